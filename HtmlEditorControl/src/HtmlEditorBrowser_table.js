// Page side of HtmlEditorBrowser: the table at the caret and its rows and columns.
var tableDesignStyleName = '';

function getTable()
{
	return findParent(getSelectionParentElement(), byTag(['TABLE']));
}

function getTableCell()
{
	return findParent(getSelectionParentElement(), byTag(['TD', 'TH']));
}

// Removes a table left with no cells.
function removeEmptyTable(table)
{
	if (table.getElementsByTagName('td').length + table.getElementsByTagName('th').length == 0)
		table.parentNode.removeChild(table);
}

function insertTableRow()
{
	var cell = getTableCell();
	if (!cell)
		return;
	var row = cell.parentNode;
	var newRow = row.parentNode.insertRow(row.sectionRowIndex + 1);
	for (var i = 0; i < row.cells.length; i++)
		newRow.insertCell(i).innerHTML = '<br/>';
	modified();
}

function deleteTableRow()
{
	var cell = getTableCell();
	if (!cell)
		return;
	var table = getTable();
	cell.parentNode.parentNode.removeChild(cell.parentNode);
	removeEmptyTable(table);
	modified();
}

function insertTableColumn()
{
	var cell = getTableCell();
	if (!cell)
		return;
	var rows = getTable().rows;
	for (var i = 0; i < rows.length; i++)
		rows[i].insertCell(Math.min(cell.cellIndex + 1, rows[i].cells.length)).innerHTML = '<br/>';
	modified();
}

function deleteTableColumn()
{
	var cell = getTableCell();
	if (!cell)
		return;
	var table = getTable();
	var index = cell.cellIndex;
	for (var i = 0; i < table.rows.length; i++)
	{
		if (table.rows[i].cells.length > index)
			table.rows[i].deleteCell(index);
	}
	removeEmptyTable(table);
	modified();
}
