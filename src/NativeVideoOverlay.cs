using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json.Linq;
using WinForms     = System.Windows.Forms;
using WinFormsCtrl = System.Windows.Forms.Control;

namespace Talvilio.Windows
{
	/// <summary>
	/// Camada nativa do video da tela de boas-vindas.
	///
	/// O host CefSharp nao decodifica o video, entao ele nao aparece na pagina.
	/// Aqui o arquivo inteiro e baixado para um cache local e executado por
	/// MediaElement (Media Foundation), posicionado no mesmo lugar do <video>.
	///
	/// A deteccao do retangulo do <video> roda em JavaScript, que e o unico lugar
	/// que enxerga layout, scroll e overlays de popup.
	/// </summary>
	internal sealed class NativeVideoOverlay : IDisposable
	{
		/// <summary>
		/// This must match the name the injected script binds through CefSharp.BindObjectAsync and
		/// reads as window.ddtVideoBridge.
		/// </summary>
		const string ObjectName = "ddtVideoBridge";

		/// <summary>WM_MOUSEWHEEL — o host nativo tapa o CEF por cima; encaminha a roda.</summary>
		const int WmMouseWheel = 0x020A;

		static readonly string LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tank55", "video-overlay.log");

		readonly Form                    _form;
		readonly ChromiumWebBrowser      _browser;
		readonly WinFormsCtrl            _hud;
		readonly WheelMessageFilter      _filter;

		ElementHost        _host;
		MediaElement       _player;
		string             _currentSrc;
		string             _pendingSrc;
		string             _openedSrc;
		bool               _wpfReady;
		bool               _modalOn;
		bool               _disposed;
		WinForms.Timer    _ticker;
		int                _ticks;
		/// <summary>
		/// These are the sources with a download in flight. Repeated reports and ticks call TryOpen
		/// while they wait, and this set stops a second download of the same src.
		/// </summary>
		readonly HashSet<string> _baixando = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Area do buraco (botao) recortado na regiao do host.</summary>
		Rectangle _holeAt = Rectangle.Empty;
		/// <summary>Tamanho do host quando a regiao atual foi montada.</summary>
		Size _regionSize = Size.Empty;

		public NativeVideoOverlay(Form form, ChromiumWebBrowser browser, WinFormsCtrl hud)
		{
			_form = form;
			_browser = browser;
			_hud = hud;
			_filter = new WheelMessageFilter(this);
		}

		public void Attach()
		{
			try
			{
				// Only the main frame is handled. Inject can run many times for one document; the
				// script's __ddtStarted guard keeps a single set of listeners.
				_browser.FrameLoadEnd += delegate(object sender, FrameLoadEndEventArgs e)
				{
					if (!e.Frame.IsMain) return;
					Log("frameloadend: " + e.Url);
					Inject();
				};
				// The bridge is bound as async, so its methods are called off the UI thread. That
				// is why OnReport hands its work to Post.
				_browser.JavascriptObjectRepository.Register(ObjectName, new Bridge(this), isAsync: true, options: BindingOptions.DefaultBinder);
				WinForms.Application.AddMessageFilter(_filter);
				Log("overlay pronto (cef " + (Cef.CefSharpVersion ?? "?") + ")");
			}
			catch (Exception ex)
			{
				Log("attach: " + ex.Message);
			}
		}

		// ----------------------------------------------------------------------
		// Relatorio vindo do JavaScript
		// ----------------------------------------------------------------------

		void OnReport(string json)
		{
			if (_disposed || string.IsNullOrEmpty(json)) return;

			JObject d;
			try { d = JObject.Parse(json); } catch { return; }

			string src = (string)d["src"];
			double iw  = Num(d["iw"]);
			double ih  = Num(d["ih"]);

			// A report with no src, or a zero viewport size, hides the player. Rejecting iw or ih
			// <= 0 here also keeps Update from dividing by zero.
			if (string.IsNullOrEmpty(src) || iw <= 0 || ih <= 0)
			{
				Post(Hide);
				return;
			}

			// O JS reporta em pixels LOGICOS da pagina (innerWidth); a conversao
			// para pixels do formulario e feita em Update.
			// <a> do botao do hero (em layout logico, como os outros rects).
			double x  = Num(d["x"]), y = Num(d["y"]), w = Num(d["w"]), h = Num(d["h"]);
			double bx = Num(d["bx"]), by = Num(d["by"]), bw = Num(d["bw"]), bh = Num(d["bh"]);
			bool modal = Num(d["m"]) > 0;
			Post(delegate { Update(src, x, y, w, h, iw, ih, bx, by, bw, bh, modal); });
		}

		static double Num(JToken t)
		{
			if (t == null) return 0;
			// A missing or malformed number reads as 0. For bx..bh that means no hole, because
			// Update requires bw and bh > 2.
			try { return t.ToObject<double>(); } catch { return 0; }
		}

		void Post(Action action)
		{
			try
			{
				if (_disposed || _form.IsDisposed) return;
				// After Dispose, actions are dropped silently, including download completions.
				if (_form.InvokeRequired) _form.BeginInvoke(action);
				else action();
			}
			catch { }
		}

		// ----------------------------------------------------------------------
		// Player nativo
		// ----------------------------------------------------------------------

		void EnsureHost()
		{
			if (_host != null) return;

			// The player is always silent. UniformToFill crops the video to fill the host
			// rectangle. With Manual behaviour, playback starts only through an explicit Play.
			_player = new MediaElement
			{
				LoadedBehavior = System.Windows.Controls.MediaState.Manual,
				UnloadedBehavior = System.Windows.Controls.MediaState.Manual,
				Stretch = System.Windows.Media.Stretch.UniformToFill,
				IsMuted = true,
				Volume = 0,
				ScrubbingEnabled = false
			};
			// LoadedBehavior manual exige Play chamado DEPOIS de o elemento estar
			// carregado; antes disso a fonte fica pendente e nada acontece (sem
			// erro). Tenta abrir tanto no evento Loaded quanto a cada relatorio.
			_player.Loaded += Player_Loaded;
			_player.MediaOpened += Player_MediaOpened;
			_player.MediaEnded += delegate
			{
				// Sem loop automatico: volta ao inicio e toca de novo.
				try { _player.Position = TimeSpan.Zero; _player.Play(); } catch { }
			};
			_player.MediaFailed += delegate(object s, System.Windows.ExceptionRoutedEventArgs e)
			{
				Exception ex = e == null ? null : e.ErrorException;
				Log("MediaFailed: " + (ex == null ? "?" : ex.GetType().Name + " hr=0x" + ex.HResult.ToString("X8", CultureInfo.InvariantCulture) + " " + ex.Message));
			};
			_host = new ElementHost { Child = _player, BackColor = Color.Black, Visible = false };
			_form.Controls.Add(_host);
			// Por cima de tudo dentro do form, mas ABAIXO do HUD.
			_host.BringToFront();
			if (_hud != null) _hud.BringToFront();
			Log("player nativo criado");
		}

		void Player_MediaOpened(object sender, EventArgs e)
		{
			try
			{
				int w = _player.NaturalVideoWidth, h = _player.NaturalVideoHeight;
				Log(string.Format(CultureInfo.InvariantCulture, "MediaOpened {0}x{1} dur={2} download={3} buffer={4}", w, h, _player.NaturalDuration, _player.DownloadProgress, _player.BufferingProgress));
				_player.Play();
				// Passa a proporcao real do arquivo para a pagina e esconde o <video>
				// do DOM, ja que o player nativo pinta a mesma coisa por cima.
				double ratio = w > 0 && h > 0 ? (double)h / w : 0;
				// The number is formatted with the invariant culture, so the decimal separator is
				// always a dot in the script, whatever the UI culture. At most six decimals are
				// kept.
				string script = "(function(){var r=" + ratio.ToString("0.######", CultureInfo.InvariantCulture) + ";window.__ddtRatio=r;var l=document.getElementsByTagName('video');for(var i=0;i<l.length;i++){l[i].style.visibility='hidden';}})()";
				_browser.ExecuteScriptAsync(script);
			}
			catch (Exception ex) { Log("mediaopened: " + ex.Message); }
		}

		void Player_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				Log("wpf element loaded");
				_wpfReady = true;
				TryOpen();
			}
			catch (Exception ex) { Log("loaded: " + ex.Message); }
		}

		void TryOpen()
		{
			if (!_wpfReady) return;
			string src = _pendingSrc;
			// Comparing with _openedSrc makes TryOpen repeatable. Calls from reports and ticks
			// never reload a source that is already open.
			if (string.IsNullOrEmpty(src) || src == _openedSrc) return;

			Uri uri;
			// Anything that is not an absolute http or https URI goes to PlayLocal unchanged. A
			// relative path then fails to build a Uri there and is only logged.
			if (!Uri.TryCreate(src, UriKind.Absolute, out uri) ||
				(uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				// Ja e um caminho local.
				_openedSrc = src;
				PlayLocal(src);
				return;
			}

			string cache = CachePath(uri);
			// A zero-length cache file counts as missing, so the video is downloaded again.
			if (File.Exists(cache) && LengthOf(cache) > 0)
			{
				_openedSrc = src;
				PlayLocal(cache);
				return;
			}

			// Ainda nao baixou: inicia o download e toca quando chegar. O proximo
			// relatorio de layout chama TryOpen de novo e entao ja abre.
			if (_baixando.Contains(src)) return;
			_baixando.Add(src);
			Baixar(src, uri, cache);
		}

		void PlayLocal(string arquivo)
		{
			try
			{
				_player.Source = new Uri(arquivo, UriKind.Absolute);
				Log("video: " + arquivo);
				// MediaOpened pode nunca disparar — inicia por aqui tambem e depois
				// fica conferindo o estado a cada intervalo.
				try { _player.Play(); } catch (Exception pe) { Log("play: " + pe); }
				// The ticker is restarted for each new source.
				StartTicker();
			}
			catch (Exception ex) { Log("playlocal: " + ex.Message); }
		}

		void Baixar(string src, Uri uri, string destino)
		{
			Log("baixando: " + uri);
			Task.Run(delegate
			{
				// The download goes to a .part file and is moved into place afterwards. TryOpen
				// treats any non-empty file at the cache path as ready, so it never sees a partial
				// file.
				string temp = destino + ".part";
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(destino));
					using (var wc = new WebClient())
					{
						if (File.Exists(temp)) File.Delete(temp);
						wc.DownloadFile(uri, temp);
					}
					// File.Move on .NET Framework throws if the target exists, so any old file is
					// deleted first.
					if (File.Exists(destino)) File.Delete(destino);
					File.Move(temp, destino);
					Log("baixado: " + (LengthOf(destino) / 1024) + " KB");
				}
				catch (Exception ex)
				{
					Log("download falhou: " + ex.Message);
					try { if (File.Exists(temp)) File.Delete(temp); } catch { }
				}

				// Back on the UI thread, the src always leaves _baixando, even after a failure, so
				// a later TryOpen can retry. The file plays only if it is still the wanted source.
				Post(delegate
				{
					_baixando.Remove(src);
					if (_pendingSrc == src && File.Exists(destino) && LengthOf(destino) > 0)
					{
						_openedSrc = src;
						PlayLocal(destino);
					}
				});
			});
		}

		static long LengthOf(string arquivo)
		{
			try { return new FileInfo(arquivo).Length; } catch { return 0; }
		}

		static string CachePath(Uri uri)
		{
			string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tank55", "video-cache");
			string ext = Path.GetExtension(uri.AbsolutePath);
			// The extension includes the dot. One longer than six characters, or none at all,
			// becomes ".mp4".
			if (string.IsNullOrEmpty(ext) || ext.Length > 6) ext = ".mp4";

			// Hash do endereco remoto como nome do arquivo no cache.
			unchecked
			{
				int h = 17;
				// The hash covers AbsoluteUri, query included, and wraps on overflow. Masking the
				// sign bit keeps it non-negative, and "x8" pads it to eight hex digits.
				foreach (char c in uri.AbsoluteUri) h = h * 31 + c;
				return Path.Combine(dir, (h & int.MaxValue).ToString("x8", CultureInfo.InvariantCulture) + ext);
			}
		}

		// ----------------------------------------------------------------------
		// Diagnostico do disparo: confere o estado do player a cada intervalo
		// ate haver frame natural ou 8 ticks, logando o primeiro e o ultimo.
		// ----------------------------------------------------------------------

		void StartTicker()
		{
			try
			{
				if (_ticker == null)
				{
					// Ticks come every 2 s, and the ticker stops by the 8th, so checks last about
					// 14 s.
					_ticker = new WinForms.Timer { Interval = 2000 };
					_ticker.Tick += Ticker_Tick;
				}
				_ticks = 0;
				_ticker.Stop();
				_ticker.Start();
				// The first tick runs at once, so the first state log is written immediately.
				Ticker_Tick(null, EventArgs.Empty);
			}
			catch (Exception ex) { Log("ticker: " + ex.Message); }
		}

		void StopTicker()
		{
			try { if (_ticker != null) _ticker.Stop(); } catch { }
		}

		void Ticker_Tick(object sender, EventArgs e)
		{
			try
			{
				if (_disposed || _player == null || _host == null) { StopTicker(); return; }
				_ticks++;
				// Readiness is also taken from IsLoaded, so opening does not depend only on the
				// Loaded event.
				if (_player.IsLoaded) _wpfReady = true;
				// Re-tenta abrir a cada tick enquanto houver algo pendente.
				// TryOpen nao faz nada se nao ha fonte pendente ou ja abriu esta.
				TryOpen();
				// The state is logged on the first tick, and again on the 8th if no video frame
				// has appeared by then.
				if (_ticks == 1 || (_player.NaturalVideoWidth <= 0 && _ticks >= 8))
					Log(string.Format(
						CultureInfo.InvariantCulture,
						"estado: loaded={0} natW={1} pos={2} down={3} hostVis={4}",
						_player.IsLoaded,
						_player.NaturalVideoWidth,
						_player.Position,
						_player.DownloadProgress,
						_host.Visible));
				if (_ticks >= 8 || _player.NaturalVideoWidth > 0) StopTicker();
			}
			catch (Exception ex)
			{
				Log("tick: " + ex.Message);
				StopTicker();
			}
		}

		// ----------------------------------------------------------------------

		void Update(string src, double x, double y, double w, double h, double iw, double ih,
			double bx, double by, double bw, double bh, bool modal)
		{
			try
			{
				if (modal != _modalOn)
				{
					_modalOn = modal;
					Log("modal: " + modal);
				}

				// While a modal is open the src is not recorded. The next report after it closes
				// differs in "m", so it arrives and is processed.
				if (modal) { Hide(); return; }

				EnsureHost();

				// Pixels logicos da pagina -> pixels do browser -> posicao no
				// formulario.
				double scaleX = _browser.ClientSize.Width / iw;
				double scaleY = _browser.ClientSize.Height / ih;
				if (scaleX <= 0 || scaleY <= 0) return;

				// Width and height are at least 1, so the host never collapses to an empty
				// rectangle.
				var bounds = new Rectangle(
					_browser.Left + (int)Math.Round(x * scaleX),
					_browser.Top + (int)Math.Round(y * scaleY),
					Math.Max(1, (int)Math.Round(w * scaleX)),
					Math.Max(1, (int)Math.Round(h * scaleY)));

				if (_host.Bounds != bounds) _host.Bounds = bounds;
				if (!_host.Visible)
				{
					_host.Visible = true;
					// Index 0 is the top of the form's z-order. The HUD is raised again right
					// after so it stays above the player.
					_form.Controls.SetChildIndex(_host, 0);
					// Reafirma o HUD por cima do player.
					if (_hud != null) _hud.BringToFront();
				}

				// <a class="showcase-button"> em coordenadas de formulario; o buraco
				// so se aplica dentro do proprio rect do video.
				Rectangle holeScreen = Rectangle.Empty;
				if (bw > 2 && bh > 2)
				{
					holeScreen = new Rectangle(
						_browser.Left + (int)Math.Round(bx * scaleX),
						_browser.Top + (int)Math.Round(by * scaleY),
						(int)Math.Round(bw * scaleX),
						(int)Math.Round(bh * scaleY));
				}
				ApplyRegion(bounds, holeScreen);

				// A changed src only becomes pending here. TryOpen then opens it, starts a
				// download, or waits for WPF to be ready.
				if (!string.Equals(src, _currentSrc, StringComparison.OrdinalIgnoreCase))
				{
					_currentSrc = src;
					_pendingSrc = src;
				}
				TryOpen();
			}
			catch (Exception ex) { Log("update: " + ex); }
		}

		/// <summary>
		/// Recorta o buraco do botao na regiao do host (coordenadas locais,
		/// descontando o offset do host). Sem buraco -> sem regiao (normal).
		/// </summary>
		void ApplyRegion(Rectangle hostRect, Rectangle holeScreen)
		{
			try
			{
				// The region uses host-local coordinates, with the origin at the host's top-left
				// corner.
				var visible = new Rectangle(0, 0, hostRect.Width, hostRect.Height);
				Rectangle hole = Rectangle.Empty;
				if (holeScreen.Width > 0 && holeScreen.Height > 0)
				{
					var h = holeScreen;
					h.Offset(-hostRect.X, -hostRect.Y);
					// The hole is clipped to the host. A button wholly outside the video leaves it
					// empty, and the region is cleared.
					hole = Rectangle.Intersect(visible, h);
				}

				if (hole.Width <= 0 || hole.Height <= 0)
				{
					if (_host.Region != null)
					{
						var old = _host.Region;
						_host.Region = null;
						old.Dispose();
					}
					_holeAt = Rectangle.Empty;
					return;
				}

				// When neither the hole nor the host's size has changed, the current region is kept
				// rather than rebuilt on every report.
				if (_holeAt == hole && _regionSize == visible.Size && _host.Region != null) return; // nada mudou

				_holeAt = hole;
				_regionSize = visible.Size;
				Region r = new Region(visible);
				r.Exclude(hole);
				Region previous = _host.Region;
				_host.Region = r;
				// The previous region is disposed only after the new one is assigned.
				if (previous != null) previous.Dispose();
			}
			catch (Exception ex) { Log("regiao: " + ex.Message); }
		}

		void Hide()
		{
			try { if (_host != null && _host.Visible) _host.Visible = false; } catch { }
		}

		void Inject()
		{
			try
			{
				// A script cannot run before the browser is initialized. The next main-frame
				// FrameLoadEnd tries again.
				if (!_browser.IsBrowserInitialized)
				{
					Log("inject ignorado: browser nao inicializado");
					return;
				}
				Log("inject enviado");
				_browser.ExecuteScriptAsync(InjectScript);
			}
			catch (Exception ex) { Log("inject: " + ex.Message); }
		}

		/// <summary>
		/// Encaminha a roda para o CEF quando o cursor esta sobre o video (o host
		/// nativo fica por cima e engole WM_MOUSEWHEEL). Sem isso a pagina nao rola.
		/// </summary>
		bool ForwardWheel(IntPtr wParam, IntPtr lParam)
		{
			if (_disposed || _host == null || !_host.Visible) return false;

			// WM_MOUSEWHEEL: LPARAM com x/y em coordenadas de TELA.
			long l = lParam.ToInt64();
			// The words are cast to short so that points on monitors left of or above the primary
			// one stay negative. Example: a low word of 0x0032 and a high word of 0xFFF6 give (50,
			// -10).
			var screen = new Point((short)(l & 0xFFFF), (short)((l >> 16) & 0xFFFF));
			if (!_host.RectangleToScreen(_host.ClientRectangle).Contains(screen)) return false;

			// The high word of wParam is the signed wheel delta; one notch is ±120.
			int rolagem = (short)((wParam.ToInt64() >> 16) & 0xFFFF);

			var host = _browser.GetBrowserHost();
			if (host == null) return false;

			// Converte o ponto de tela para coordenadas do browser.
			Point local = _browser.PointToClient(screen);
			// The delta is sent as vertical scrolling only; the horizontal delta is 0.
			host.SendMouseWheelEvent(local.X, local.Y, 0, rolagem, CefEventFlags.None);
			// Returning true consumes the message, so the host does not also receive it.
			return true;
		}

		// ----------------------------------------------------------------------

		// Script injetado na pagina: localiza o <video>, reporta o retangulo dele,
		// o do botao e o estado de popup ao launcher.
		const string InjectScript = @"
(function () {
	if (window.__ddtStarted) { return; }
	window.__ddtStarted = true;

	function call(name, arg) {
		var b = window.ddtVideoBridge;
		if (!b) { return false; }
		var fn = b[name];
		if (typeof fn !== 'function') { fn = b[name.charAt(0).toUpperCase() + name.slice(1)]; }
		if (typeof fn !== 'function') { return false; }
		try { fn(arg); return true; } catch (e) { return false; }
	}

	function log(m) {
		try { console.log('DDT: ' + m); } catch (e) { }
		call('log', '' + m);
	}

	var sent = '';

	function modalOpen() {
		// Heuristica generica: qualquer camada de popup/modal visivel cobre a pagina.
		var sel = '.popup-overlay, .modal, .modal-overlay, .popup';
		var list = document.querySelectorAll(sel);
		for (var i = 0; i < list.length; i++) {
			var st = window.getComputedStyle(list[i]);
			if (st.display === 'none' || st.visibility === 'hidden' || parseFloat(st.opacity) === 0) { continue; }
			var r = list[i].getBoundingClientRect();
			if (r.width < 50 || r.height < 50) { continue; }
			if (list[i].getAttribute('aria-hidden') === 'true') { continue; }
			return 1;
		}
		return 0;
	}

	function find() {
		var list = document.getElementsByTagName('video');
		var iw = window.innerWidth || 1;
		var ih = window.innerHeight || 1;
		var out = { iw: iw, ih: ih, n: list.length, m: modalOpen() };
		for (var i = 0; i < list.length; i++) {
			var v = list[i];
			var src = v.getAttribute('data-ddt-src') || v.currentSrc || v.src || '';
			if (!src) {
				var cs = v.getElementsByTagName('source');
				if (cs.length) { src = cs[0].src || cs[0].getAttribute('src') || ''; }
			}
			if (!src) { continue; }
			v.setAttribute('data-ddt-src', src);

			// Mantem o <video> na proporcao real do arquivo, recalculando a cada
			// resize (o CEF nao sabe a proporcao, entao o Blink usaria 300x150).
			var ratio = window.__ddtRatio || 0;
			if (ratio > 0) {
				var wpx = Math.round(v.getBoundingClientRect().width);
				if (wpx > 0) {
					var th = Math.round(wpx * ratio);
					if (v.__ddtH !== th) { v.style.height = th + 'px'; v.__ddtH = th; }
				}
			}

			var r = v.getBoundingClientRect();
			if (r.width < 8 || r.height < 8) { continue; }
			out.src = src; out.x = r.left; out.y = r.top; out.w = r.width; out.h = r.height;

			// <a> do botao do hero (sobretopico do video): reporta junto para o
			// launcher nao cobri-lo com o player nativo.
			var btn = document.querySelector('.showcase-button-container, #showcase-button');
			if (btn) {
				var br = btn.getBoundingClientRect();
				if (br.width > 4 && br.height > 4) {
					out.bx = br.left; out.by = br.top; out.bw = br.width; out.bh = br.height;
				}
			}
			return out;
		}
		return out;
	}

	function report() {
		var j = JSON.stringify(find());
		if (j === sent) { return; }
		sent = j;
		call('report', j);
	}

	function start() {
		window.addEventListener('scroll', report, true);
		window.addEventListener('resize', report, true);
		setInterval(report, 500);
		report();
		var list = document.getElementsByTagName('video');
		log('videos na pagina: ' + list.length);
		for (var i = 0; i < list.length; i++) {
			var v = list[i];
			var r = v.getBoundingClientRect();
			var st = window.getComputedStyle(v);
			log('video[' + i + '] w=' + Math.round(r.width) + ' h=' + Math.round(r.height) +
				' x=' + Math.round(r.left) + ' y=' + Math.round(r.top) +
				' display=' + st.display + ' vis=' + st.visibility + ' z=' + st.zIndex +
				' src=' + (v.currentSrc || v.src || '(vazio)'));
		}
		var b = document.querySelector('.showcase-button-container');
		if (b) {
			var br = b.getBoundingClientRect();
			var bs = window.getComputedStyle(b);
			log('botao x=' + Math.round(br.left) + ' y=' + Math.round(br.top) +
				' w=' + Math.round(br.width) + ' h=' + Math.round(br.height) +
				' z=' + bs.zIndex + ' pos=' + bs.position);
		} else { log('botao showcase nao encontrado'); }
		var bd = window.getComputedStyle(document.body);
		log('body bg=' + bd.backgroundColor + ' cor=' + bd.color);
	}

	if (window.CefSharp && CefSharp.BindObjectAsync) {
		CefSharp.BindObjectAsync('ddtVideoBridge').then(
			function () { log('bind ok'); start(); },
			function (e) { log('bind falhou: ' + e); });
	} else {
		log('CefSharp.BindObjectAsync indisponivel');
		start();
	}
})();
";

		// ----------------------------------------------------------------------

		static void Log(string message)
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
				File.AppendAllText(LogPath, DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + "  " + message + Environment.NewLine);
			}
			catch { }
		}

		public void Dispose()
		{
			// This is set first so that pending Post callbacks and late reports become no-ops.
			_disposed = true;
			try { StopTicker(); if (_ticker != null) { _ticker.Dispose(); _ticker = null; } } catch { }
			// After removal, wheel messages no longer reach ForwardWheel.
			try { WinForms.Application.RemoveMessageFilter(_filter); } catch { }
			try
			{
				if (_host != null && _host.Region != null)
				{
					var r = _host.Region;
					_host.Region = null;
					r.Dispose();
				}
			}
			catch { }
			try
			{
				if (_host != null)
				{
					_form.Controls.Remove(_host);
					_host.Dispose();
					_host = null;
				}
			}
			catch { }
		}

		// JS chama em outro thread — o relatorio delega para a UI via Post.
		sealed class Bridge
		{
			readonly NativeVideoOverlay _owner;

			public Bridge(NativeVideoOverlay owner) { _owner = owner; }

			public void Report(string json) { _owner.OnReport(json); }
			public void Log(string message) { NativeVideoOverlay.Log("js: " + message); }
		}

		sealed class WheelMessageFilter : WinForms.IMessageFilter
		{
			readonly NativeVideoOverlay _owner;
			public WheelMessageFilter(NativeVideoOverlay owner) { _owner = owner; }

			public bool PreFilterMessage(ref Message m)
			{
				if (m.Msg != WmMouseWheel) return false;
				// Any exception becomes false, so the message is dispatched normally.
				try { return _owner.ForwardWheel(m.WParam, m.LParam); }
				catch { return false; }
			}
		}
	}
}
