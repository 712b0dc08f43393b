/*
 * Returns the contents of one database table as JSON text. ProcessRequest passes the context to
 * getTableData, which runs SELECT * on the table named in the TableName query string through the
 * NwindDb connection string and hands the open reader to ReadToJson. The result has the form
 * {"Columns":[names],"Rows":[[values],...]}, with every value sent as a string. Failures in either
 * method are written back as plain error text instead of JSON.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.OleDb;
using System.Text;
using System.Web;

namespace TableViewer
{
	public class SelectionHandler: IHttpHandler
	{

		#region Public Methods

		public void ProcessRequest(HttpContext context)
		{
			context.Response.ContentType = "application/octet-stream";
			this.getTableData(context);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Returning false means the runtime does not reuse one handler instance across requests.
		/// </summary>
		public bool IsReusable
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region Private Methods

		public void getTableData(HttpContext context)
		{
			try {
				String _tableName = context.Request.QueryString["TableName"];

				// A ']' would close the bracketed identifier early, so such names are refused
				// before they are placed into the SQL text.
				if (_tableName != null && _tableName.IndexOf(']') >= 0) {
					context.Response.Write("Error in getTableData: invalid table name");
					return;
				}

				String _result = "Failed to get result";
				String _sql = "SELECT * FROM [" + _tableName + "] ";

				OleDbCommand _cmd = new OleDbCommand(_sql);
				String connectionString = ConfigurationManager.ConnectionStrings["NwindDb"].ConnectionString;
				using (OleDbConnection conn = new OleDbConnection(connectionString)) {
					_cmd.Connection = conn;
					conn.Open();

					using (OleDbDataReader reader = _cmd.ExecuteReader()) {
						_result = this.ReadToJson(reader);
					}
				}

				context.Response.Write(_result);
			}
			catch (Exception ex) {
				context.Response.Write("Error in getTableData: " + ex.Message);
			}
		}

		private String ReadToJson(OleDbDataReader reader)
		{
			try {
				// get name of the fields from database
				List<String> attrName = new List<String>(20);
				Int32 _numCols = reader.FieldCount;

				for (int i = 0; i < _numCols; i++)
					attrName.Add(reader.GetName(i));

				StringBuilder sColumns = new StringBuilder("[");

				for (int i = 0; i < _numCols; i++) {
					sColumns.AppendFormat("\"{0}\",", HttpUtility.JavaScriptStringEncode(attrName[i]));
				}

				sColumns.Replace(',', ']', sColumns.Length - 1, 1);

				StringBuilder sRows = new StringBuilder("[");

				while (reader.Read()) {

					sRows.Append('[');

					for (int i = 0; i < _numCols; i++) {

						String sVal = reader[attrName[i]].ToString();

						// Binary columns turn into the text System.Byte[] through ToString, so
						// they are sent as N.A. instead.
						if (sVal == "System.Byte[]") {
							sRows.Append("\"N.A.\",");
						}
						else {
							// Double quotes become single quotes before encoding, and an empty
							// value is sent as a single space.
							sVal = HttpUtility.JavaScriptStringEncode(sVal.Replace("\"", "'"));

							if (sVal.Length == 0)
								sVal = " ";

							sRows.AppendFormat("\"{0}\",", sVal);
						}
					}

					sRows.Replace(',', ']', sRows.Length - 1, 1);
					sRows.Append(',');
				}

				// Each row leaves a trailing comma, which is swapped here for the closing bracket,
				// so two rows give [[..],[..]]. With no rows only "[" remains, and it becomes [].
				if (sRows.Length == 1)
					sRows.Append(']');
				else
					sRows.Replace(',', ']', sRows.Length - 1, 1);

				return "{\"Columns\":" + sColumns.ToString() + ",\"Rows\":" + sRows.ToString() + "}";
			}

			catch (Exception ex) {
				return "Error in ReadToJson: " + ex.Message;
			}
		}
		#endregion
	}
}
