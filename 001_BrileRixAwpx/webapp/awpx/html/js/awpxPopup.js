// The page framework's popups (linked by AwpxHtmlHeadTag): the div AwpxPopupTag writes under the
// popup's id, closed by the X of its title bar (AwpxPopupTitleTag).

function awpxPopupClose(popupId) {
  awpxGetElement(popupId).style.display = 'none';
}
