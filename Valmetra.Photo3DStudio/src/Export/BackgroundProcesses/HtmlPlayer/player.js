// Photo 3D Studio HTML player: shows the exported frames <frames>/<zoom>/<row>_<column>.jpg and
// turns them by dragging (left/right: column, up/down: row), by playing, and zooms with the wheel.
(function () {
  var s = window.playerSettings;
  var root = document.getElementById('player');
  var frames = root.getAttribute('data-frames');
  var cols = s.horizontalFramesCount, rows = s.verticalFramesCount;
  var levels = (s.zoomLevels && s.zoomLevels.length ? s.zoomLevels : [100]).slice().sort(function (a, b) { return a - b; });
  var level = Math.max(0, levels.indexOf(100));
  var col = 0, row = 0, timer = null, loaded = false, drag = null, moved = false;
  var img = document.createElement('img');
  var text = document.createElement('div');
  text.textContent = s.preloaderText || '';
  root.appendChild(text);

  function src(r, c) { return frames + '/' + levels[level] + '/' + r + '_' + c + '.jpg'; }
  function show() { img.src = src(row, col); }
  function turn(dc, dr) {
    col = ((col + dc) % cols + cols) % cols;
    row = Math.min(rows - 1, Math.max(0, row + dr));
    show();
  }
  function play() { if (!timer) timer = setInterval(function () { turn(s.reverse ? -1 : 1, 0); }, 1000 / Math.max(1, s.rotationSpeed)); }
  function stop() { clearInterval(timer); timer = null; }
  function load() {
    if (loaded) return;
    loaded = true;
    var pending = rows * cols;
    for (var r = 0; r < rows; r++) {
      for (var c = 0; c < cols; c++) {
        var i = new Image();
        i.onload = i.onerror = function () { if (--pending === 0) ready(); };
        i.src = src(r, c);
      }
    }
  }
  function ready() {
    root.removeChild(text);
    root.appendChild(img);
    show();
    if (s.autoPlay) play();
  }

  root.addEventListener('mousedown', function (e) { drag = { x: e.clientX, y: e.clientY }; moved = false; e.preventDefault(); });
  window.addEventListener('mouseup', function () { drag = null; });
  window.addEventListener('mousemove', function (e) {
    if (!drag || !loaded) return;
    var stepX = Math.max(1, img.clientWidth / cols), stepY = Math.max(1, img.clientHeight / Math.max(rows, 4));
    var dc = Math.trunc((e.clientX - drag.x) / stepX), dr = Math.trunc((e.clientY - drag.y) / stepY);
    if (dc || dr) {
      stop();
      moved = true;
      turn(s.reverse ? dc : -dc, dr);
      drag.x += dc * stepX;
      drag.y += dr * stepY;
    }
  });
  root.addEventListener('click', function () {
    if (moved) return;
    if (!loaded) load();
    else if (s.playOnClick) { if (timer) stop(); else play(); }
  });
  root.addEventListener('wheel', function (e) {
    if (!loaded) return;
    e.preventDefault();
    level = Math.min(levels.length - 1, Math.max(0, level + (e.deltaY < 0 ? 1 : -1)));
    show();
  });

  if (s.autoLoad) load();
})();
