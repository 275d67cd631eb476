// Page side of HtmlEditorBrowser: the selected image, the rectangle marking it, and image sizes.
var selectedElm = null;
var resetResizeRectOnSelectionChange = false;
var transparentSelectionStyleName = '';
var RESIZE_BAR_CLASS = '';
var resizeRect = null;

// The clicked image, or an image that is all the selection.
function getImage()
{
	if (selectedElm && selectedElm.tagName == 'IMG')
		return selectedElm;
	var sel = document.getSelection();
	if (sel.rangeCount == 0)
		return null;
	var range = sel.getRangeAt(0);
	var node = range.startContainer.childNodes[range.startOffset];
	return node && node.tagName == 'IMG' && range.endContainer == range.startContainer && range.endOffset == range.startOffset + 1 ? node : null;
}

// A click on an image selects it, with the selection highlight hidden; a click elsewhere ends that.
function onImageClick(e)
{
	var image = e.target.tagName == 'IMG' ? e.target : null;
	if (image)
	{
		var range = document.createRange();
		range.selectNode(image);
		var sel = document.getSelection();
		sel.removeAllRanges();
		sel.addRange(range);
	}
	selectElement(image);
}

function selectElement(element)
{
	selectedElm = element;
	if (!document.getElementById(transparentSelectionStyleName))
	{
		var style = document.createElement('style');
		style.id = transparentSelectionStyleName;
		style.textContent = '.' + transparentSelectionStyleName + ' ::selection { background: transparent; }';
		document.head.appendChild(style);
	}
	document.body.classList.toggle(transparentSelectionStyleName, !!element);
	updateResizeRect(element);
}

// Outlines the selected image; called for an element that changed, it follows that element's
// new size. The rectangle sits outside the body, so it is no part of the content.
function updateResizeRect(element)
{
	if (element && element != selectedElm)
		return;
	if (!resizeRect)
	{
		resizeRect = document.createElement('div');
		resizeRect.style.cssText = 'position: absolute; border: 1px dashed #3070c0; pointer-events: none;';
		document.documentElement.appendChild(resizeRect);
	}
	resizeRect.className = RESIZE_BAR_CLASS;
	resizeRect.style.display = selectedElm ? 'block' : 'none';
	if (selectedElm)
	{
		var rect = selectedElm.getBoundingClientRect();
		resizeRect.style.left = (rect.left + window.pageXOffset - 1) + 'px';
		resizeRect.style.top = (rect.top + window.pageYOffset - 1) + 'px';
		resizeRect.style.width = rect.width + 'px';
		resizeRect.style.height = rect.height + 'px';
	}
}

// Leaving the image with the caret ends its selection.
function updateImageSelection()
{
	if (selectedElm && !document.getSelection().containsNode(selectedElm, false))
		selectElement(null);
	else if (resetResizeRectOnSelectionChange)
		updateResizeRect(selectedElm);
	resetResizeRectOnSelectionChange = false;
}

// -1, -1 removes the size. With proportions kept, the image fits in width × height and grows
// beyond its natural size only with enlargeSmaller.
function setImageSize(image, width, height, keepProportions, enlargeSmaller)
{
	if (width < 0 && height < 0)
	{
		image.removeAttribute('width');
		image.removeAttribute('height');
	}
	else
	{
		if (keepProportions !== false && image.naturalWidth > 0 && image.naturalHeight > 0)
		{
			var scale = Math.min(width / image.naturalWidth, height / image.naturalHeight);
			if (scale > 1 && !enlargeSmaller)
				scale = 1;
			width = Math.round(image.naturalWidth * scale);
			height = Math.round(image.naturalHeight * scale);
		}
		image.width = width;
		image.height = height;
	}
	image.style.width = image.style.height = '';
	updateResizeRect(image);
	modified();
}
