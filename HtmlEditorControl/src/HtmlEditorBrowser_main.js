// Page side of HtmlEditorBrowser: formatting, queries at the caret, links, key handling and the
// events sent back through the registered callbacks (selectionChange, textModified, linkMouseEnter,
// linkMouseLeave, linkClick, windowScroll, mouseUp). The editor assigns the settings below after
// this script.
var allowModify = false;
var allowLinksDetect = false;
var capitalizeFirstLetter = false;
var regex = null;
var fontUnits = 'pt';
var dragDropSelectionId = '';
var selection = document.getSelection(); // read by the editor's link script

// Style toggles given at a collapsed caret wait here, with that caret, and apply to the next
// character typed there.
var pendingCommands = [];
var pendingCaret = null;
var toggleCommands = ['bold', 'italic', 'underline', 'strikethrough'];

function findParent(node, test)
{
	for (; node && node != document.documentElement; node = node.parentNode)
	{
		if (node.nodeType == Node.ELEMENT_NODE && test(node))
			return node;
	}
	return null;
}

function byTag(tagNames)
{
	return function (node) { return tagNames.indexOf(node.tagName) >= 0; };
}

function getSelectionParentElement()
{
	var sel = document.getSelection();
	var node = sel.rangeCount > 0 ? sel.getRangeAt(0).commonAncestorContainer : document.body;
	return node.nodeType == Node.ELEMENT_NODE ? node : node.parentNode;
}

function getBlockElement()
{
	return findParent(getSelectionParentElement(), function (node) {
		return node == document.body || /^(P|DIV|LI|TD|TH|H[1-6]|BLOCKQUOTE|PRE)$/.test(node.tagName);
	}) || document.body;
}

function modified()
{
	if (allowModify)
		textModified();
}

function trim(str, chars)
{
	if (!str)
		return str;
	var start = 0, end = str.length;
	while (start < end && chars.indexOf(str.charAt(start)) >= 0)
		start++;
	while (end > start && chars.indexOf(str.charAt(end - 1)) >= 0)
		end--;
	return str.substring(start, end);
}

function execCommandText(command, value)
{
	var name = command.toLowerCase();
	var sel = document.getSelection();
	if (sel.isCollapsed && toggleCommands.indexOf(name) >= 0)
	{
		pendingCommands.push(name);
		pendingCaret = { node: sel.focusNode, offset: sel.focusOffset };
	}
	else
		document.execCommand(command, false, value);
}

function countCommands(command)
{
	return pendingCommands.filter(function (name) { return name == command; }).length;
}

function applyPendingCommands()
{
	var commands = pendingCommands;
	pendingCommands = [];
	commands.forEach(function (name) { document.execCommand(name, false, null); });
}

function removeFormatting()
{
	pendingCommands = [];
	document.execCommand('removeFormat', false, null);
}

// Sets the HTML size, then gives the font elements made for the selection the exact size.
function setFontSize(htmlSize, size, unit)
{
	document.execCommand('fontSize', false, htmlSize);
	var sel = document.getSelection();
	var fonts = document.querySelectorAll('font[size="' + htmlSize + '"]');
	for (var i = 0; i < fonts.length; i++)
	{
		if (sel.rangeCount > 0 && sel.getRangeAt(0).intersectsNode(fonts[i]))
		{
			fonts[i].removeAttribute('size');
			fonts[i].style.fontSize = size + (unit || fontUnits);
		}
	}
}

function getAlignment()
{
	var commands = ['justifyCenter', 'justifyRight', 'justifyFull'];
	for (var i = 0; i < commands.length; i++)
	{
		if (document.queryCommandState(commands[i]))
			return commands[i];
	}
	return 'justifyLeft';
}

function getDirection()
{
	var node = findParent(getSelectionParentElement(), function (node) { return node.dir; });
	return node ? node.dir.toLowerCase() : '';
}

function isLtr()
{
	return getDirection() == 'ltr';
}

function isRtl()
{
	return getDirection() == 'rtl';
}

function setDirection(dir)
{
	if (getBlockElement() == document.body)
		document.execCommand('formatBlock', false, '<div>');
	getBlockElement().dir = dir;
	modified();
}

function formatLtr()
{
	setDirection('ltr');
}

function formatRtl()
{
	setDirection('rtl');
}

// Colours in any CSS form as [red, green, blue, alpha], read through a probe element.
function ColorToColorArray(color)
{
	var probe = document.createElement('span');
	probe.style.color = color;
	document.documentElement.appendChild(probe);
	var values = getComputedStyle(probe).color.match(/[\d.]+/g) || [];
	document.documentElement.removeChild(probe);
	return [+values[0] || 0, +values[1] || 0, +values[2] || 0, values.length > 3 ? +values[3] : 1];
}

function ColorArraysEqual(a, b)
{
	return a.length == b.length && a.every(function (value, i) { return value == b[i]; });
}

function getList()
{
	return findParent(getSelectionParentElement(), byTag(['OL', 'UL']));
}

function getListType()
{
	var list = getList();
	if (!list)
		return null;
	return list.style.listStyleType || list.type || (list.tagName == 'OL' ? 'decimal' : 'disc');
}

// Makes a list of the given type; the same list again removes it.
function insertList(tagName, command, type)
{
	var list = getList();
	if (!list || list.tagName != tagName || !type || list.style.listStyleType == type)
	{
		document.execCommand(command, false, null);
		list = getList();
	}
	if (list && list.tagName == tagName && type)
		list.style.listStyleType = type;
}

function insertOrderedList(type)
{
	insertList('OL', 'insertOrderedList', type);
}

function insertUnorderedList(type)
{
	insertList('UL', 'insertUnorderedList', type);
}

// The link at the selection, or the first one in it; with select, its text becomes the selection.
function getLink(select)
{
	var sel = document.getSelection();
	if (sel.rangeCount == 0)
		return null;
	var range = sel.getRangeAt(0);
	var link = findParent(range.commonAncestorContainer, byTag(['A']));
	if (!link && !range.collapsed)
	{
		link = Array.prototype.filter.call(document.getElementsByTagName('a'), function (a) { return range.intersectsNode(a); })[0] || null;
	}
	if (link && select)
	{
		var linkRange = document.createRange();
		linkRange.selectNodeContents(link);
		sel.removeAllRanges();
		sel.addRange(linkRange);
	}
	return link;
}

function isFullySelected(element)
{
	var sel = document.getSelection();
	if (sel.rangeCount == 0)
		return false;
	var range = sel.getRangeAt(0);
	var elementRange = document.createRange();
	elementRange.selectNodeContents(element);
	return range.compareBoundaryPoints(Range.START_TO_START, elementRange) <= 0 && range.compareBoundaryPoints(Range.END_TO_END, elementRange) >= 0;
}

function removeLink()
{
	if (getLink(true))
		document.execCommand('unlink', false, null);
}

// A click on a link does not follow it; the editor follows it on Ctrl+click.
function setEventsToLink(link)
{
	if (!link)
		return;
	link.onmouseenter = function () { linkMouseEnter(this); };
	link.onmouseleave = function () { linkMouseLeave(this); };
	link.onclick = function () { linkClick(this); return false; };
}

function setLinksCallbacks()
{
	Array.prototype.forEach.call(document.getElementsByTagName('a'), setEventsToLink);
}

// Makes a link of the word before the caret when it is an address.
function detectLink()
{
	var sel = document.getSelection();
	var node = sel.focusNode;
	if (!regex || !sel.isCollapsed || !node || node.nodeType != Node.TEXT_NODE || findParent(node, byTag(['A'])))
		return;
	var text = node.data.substring(0, sel.focusOffset);
	var start = text.search(/\S+$/);
	if (start < 0 || !regex.test(text.substring(start)))
		return;
	var word = text.substring(start);
	var range = document.createRange();
	range.setStart(node, start);
	range.setEnd(node, sel.focusOffset);
	sel.removeAllRanges();
	sel.addRange(range);
	document.execCommand('createLink', false, /^[a-z][a-z0-9+.-]*:/i.test(word) ? word : (word.indexOf('@') > 0 ? 'mailto:' : 'http://') + word);
	var link = getLink(false);
	setEventsToLink(link);
	if (link)
	{
		range = document.createRange();
		range.setStartAfter(link);
		sel.removeAllRanges();
		sel.addRange(range);
	}
}

function isSentenceStart()
{
	var sel = document.getSelection();
	if (sel.rangeCount == 0)
		return false;
	var range = sel.getRangeAt(0).cloneRange();
	range.setStart(getBlockElement(), 0);
	return /(^\s*|[.!?]\s+)$/.test(range.toString());
}

function onKeyPress(e)
{
	applyPendingCommands();
	var ch = String.fromCharCode(e.charCode || e.keyCode);
	if (allowLinksDetect && (ch == ' ' || e.keyCode == 13))
		detectLink();
	if (capitalizeFirstLetter && ch != ch.toUpperCase() && isSentenceStart())
	{
		e.preventDefault();
		document.execCommand('insertText', false, ch.toUpperCase());
	}
}

function onSelectionChange()
{
	var sel = document.getSelection();
	if (pendingCaret && (sel.focusNode != pendingCaret.node || sel.focusOffset != pendingCaret.offset))
		pendingCommands = [];
	updateImageSelection();
	selectionChange();
}

function onMouseUp()
{
	mouseUp();
}

function onScroll()
{
	windowScroll();
}

function showDragCaretOnPosition(x, y)
{
	var span = document.getElementById(dragDropSelectionId);
	if (span)
		span.parentNode.removeChild(span);
	var range = document.caretRangeFromPoint(x, y);
	if (!range)
		return;
	span = document.createElement('span');
	span.id = dragDropSelectionId;
	span.style.borderLeft = '1px solid';
	range.insertNode(span);
}

// Listeners are named, so assigning them again adds none twice.
function assignEvents()
{
	document.addEventListener('selectionchange', onSelectionChange);
	document.addEventListener('input', modified);
	document.addEventListener('keypress', onKeyPress);
	document.addEventListener('mouseup', onMouseUp);
	document.addEventListener('click', onImageClick);
	window.addEventListener('scroll', onScroll);
	setLinksCallbacks();
}

assignEvents();
var isLoaded = true;
