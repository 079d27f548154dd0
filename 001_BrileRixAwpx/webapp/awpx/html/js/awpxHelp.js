// The page framework's help (linked by AwpxHtmlHeadTag): the help button (AwpxHelpButtonTag) shows
// the help area of the page's module (AwpxHelpAreaPageHandler) for a help id; in authoring mode it
// also makes each marked area (classes "helpArea helpId_<id>") show its own help when clicked.

function awpxHelp_displayHelpUrl(helpId) {
  var module = window.location.pathname.split('/')[1];
  window.open('/' + module + '/AwpxHelpAreaPageHandler.awpx?id=' + encodeURIComponent(helpId), 'awpxHelpArea');
  return false;
}

function awpxHelp_activateHelpArea() {
  var areas = document.getElementsByClassName('helpArea');
  for (var i = 0; i < areas.length; i++) {
    var match = /(^|\s)helpId_(\S+)/.exec(areas[i].className);
    if (match) {
      areas[i].onclick = function (helpId) {
        return function () { return awpxHelp_displayHelpUrl(helpId); };
      }(match[2]);
    }
  }
  return false;
}
