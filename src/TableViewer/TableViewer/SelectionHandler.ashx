<%@ WebHandler Language="C#" Class="TableViewer.SelectionHandler" %>
