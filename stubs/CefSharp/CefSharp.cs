// Stand-in for CefSharp (CefSharp.WinForms), the embedded Chromium browser. Chromium is a
// renderer that can't run here and NuGet doesn't serve CefSharp, so this holds only the members
// that the launcher calls: the control keeps its address and registered objects, but it renders
// no page, runs no script and raises no load events.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CefSharp.WinForms;

namespace CefSharp
{
	public enum CefEventFlags
	{
		None = 0
	}

	public static class Cef
	{
		public static string CefSharpVersion
		{
			get { return "stand-in"; }
		}
	}

	public sealed class BindingOptions
	{
		public static BindingOptions DefaultBinder
		{
			get { return new BindingOptions(); }
		}
	}

	public sealed class Frame
	{
		public bool IsMain { get; set; }
	}

	public sealed class FrameLoadEndEventArgs : EventArgs
	{
		public Frame Frame { get; set; }
		public string Url { get; set; }
	}

	public sealed class JavascriptObjectRepository
	{
		readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

		public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
		{
			_objects[name] = objectToBind;
		}
	}

	public sealed class BrowserHost
	{
		public void SendMouseWheelEvent(int x, int y, int deltaX, int deltaY, CefEventFlags modifiers)
		{
		}
	}

	public static class WebBrowserExtensions
	{
		public static void ExecuteScriptAsync(this ChromiumWebBrowser browser, string script)
		{
		}

		public static BrowserHost GetBrowserHost(this ChromiumWebBrowser browser)
		{
			return browser.IsBrowserInitialized ? new BrowserHost() : null;
		}
	}
}

namespace CefSharp.WinForms
{
	public class ChromiumWebBrowser : Control
	{
		public ChromiumWebBrowser(string address)
		{
			Address = address;
			JavascriptObjectRepository = new JavascriptObjectRepository();
		}

		public string Address { get; private set; }

		public bool IsBrowserInitialized
		{
			get { return IsHandleCreated; }
		}

		public JavascriptObjectRepository JavascriptObjectRepository { get; private set; }

#pragma warning disable 67 // never raised: the stand-in loads no page
		public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
#pragma warning restore 67
	}
}
