/*
 * Serves a page whose export link calls the top window's DownloadTable script, and on the postback
 * that follows it reads a JSON table from the TableData form field and sends it back as a CSV
 * attachment. The file name comes from the FileName query string of the first request and is kept
 * in session until the postback. ExportCSV sets a session flag that tells Render to flush the
 * buffered output instead of writing page markup, so the response holds only the CSV lines.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace TableViewer
{
	public class SaveCSV : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.LinkButton lnkExport;
		protected System.Web.UI.HtmlControls.HtmlInputHidden TableData;

		protected void Page_Load(object sender, EventArgs e)
		{
			// Reset on every request so that an earlier export does not stop this request from
			// rendering normally.
			this.Session["_bExportCSVCalled"] = "false";

			if (!this.IsPostBack) {

				lnkExport.Attributes.Add("onclick", "window.top.DownloadTable();");
				this.Session["_FileName"] = this.Context.Request.QueryString["FileName"];
			}
			else {

				String sTableData = this.Context.Request.Form["TableData"];
				if (String.IsNullOrEmpty(sTableData))
					return;
				this.ExportCSV(sTableData);
			}
		}

		public void ExportCSV(string sData)
		{
			this.Session["_bExportCSVCalled"] = "true";

			String fileName = Convert.ToString(this.Session["_FileName"]);
			String strFileName;

			if (String.IsNullOrEmpty(fileName))
				strFileName = "CrimeData.csv";
			else
				strFileName = fileName;

			this.Context.Response.Clear();
			this.Context.Response.BufferOutput = true;
			this.Context.Response.ContentType = "text/csv";
			this.Context.Response.AddHeader("Content-Disposition", "attachment; filename=" + strFileName);

			System.Web.Script.Serialization.JavaScriptSerializer oSerializer =
					new System.Web.Script.Serialization.JavaScriptSerializer();

			TableData oTableData =
				oSerializer.Deserialize<TableData>(sData);

			// Each column entry's ColumnNames string is written as is on its own line, followed by
			// each row's preformatted row string, with no quoting or escaping added.
			Int32 _numCols = oTableData.Columns.Length;

			for (Int32 i = 0; i < _numCols; i++) {
				this.Context.Response.Write(oTableData.Columns[i].ColumnNames);
				this.Context.Response.Write(Environment.NewLine);
			}

			Int32 _numRows = oTableData.Rows.Length;

			for (Int32 i = 0; i < _numRows; i++) {
				this.Context.Response.Write(oTableData.Rows[i].row);
				this.Context.Response.Write(Environment.NewLine);
			}

			// This skips the remaining pipeline events but does not stop the page lifecycle, so
			// Render still runs and sees the flag.
			this.Context.ApplicationInstance.CompleteRequest();
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// The folling statement to see if this events comes from ExportCSV function
			if (Convert.ToBoolean(this.Session["_bExportCSVCalled"]))
				// this means statements after page renders at calling from ExportCSV will execute.
				Context.Response.Flush();
			else // otherwise this will follow regular process.
				base.Render(writer);
		}
	}

	public class columns
	{
		public String ColumnNames;
	}

	public class rows
	{
		public String row;
	}

	[Serializable]
	public class TableData
	{
		public columns[] Columns;
		public rows[] Rows;
	}
}
