using System;
using System.Drawing;
using System.Text.Json;
using System.Windows.Forms;
using JalbeMex.WebBrowser;
using Autodesk.UIModel;
using MFGInterop.Properties;
using stdole;

namespace MFGInterop.FDX
{
    /// <summary>
    /// Class DlgsForm create dialog window with embeded object of WebBrowser
    /// type in which in it could be load HTML page from RESOURCE or drive.
    /// Methods <see cref="HostObject.getInitData(string)"/> can be used to 
    /// transfer some initial data to HTML page in JSON format.
    /// 
    /// Very expensive to create object of <see cref="DlgsForm"/>.
    /// You shoul create it once and use many times.
    /// </summary>
    internal sealed class DlgsForm : OnlineForm
    {
        /// <summary>
        /// Resource package name; the browser loads pages from "&lt;name&gt;.dlgs" and releases it
        /// when the form closes.
        /// </summary>
        readonly string mDlgsName;
        private string mPageName = null;
        private string mQueryParams = null;
        private HostObject mHostObject = null;

        public HostObject HostObject 
        { 
            get { return mHostObject ?? (mHostObject = new HostObject()); }
            set 
            {
                // Once the browser is initialised, an existing host object stays in place, because
                // the page is already bound to the registered instance.
                if (mHostObject != null && Browser.IsBrowserInitialized)
                {
                    return;
                }
                mHostObject = value;
            }
        }

        public DlgsForm(string key, string dlgsName, int width, int height, IRegistryService reg) 
            : base(key, width, height, reg)
        {
            mDlgsName = dlgsName;
            Load += new EventHandler(Form_Load);
            FormClosed += new FormClosedEventHandler(Form_Closed);
            if (UIMThemeManager.Instance.UIMTheme["PanelBackground"] is System.Windows.Media.SolidColorBrush brush)
            {
                System.Windows.Media.Color c = brush.Color;
                this.BackColor = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
            }
        }

        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            if (!(Browser is null) && !string.IsNullOrWhiteSpace(mDlgsName))
            {
                Browser.ReleaseDlgs(mDlgsName); // release dlgs
            }
        }

        /// <summary>
        /// Registration and the first page load wait for Load, because the browser is not usable
        /// before the form is shown.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            Browser.RegisterDynamicHostObject("MFGInterop", this.HostObject);
            if (mPageName != null)
            {
                ShowPage(mPageName, mQueryParams);
            }
        }

        /// <summary>
        /// Send event to web asynch - method return immediately and does not wait a result
        /// </summary>
        /// <param name="evnName">name of event to send</param>
        /// <param name="evnData">JSON object with event parameters like data1.name1=val1,
        /// data1.name2=val2
        /// For instance:
        /// SendEvent("DraftIsFree", new {horizontal=true, vertical=false, progress=75})
        /// 
        /// There evnName="DraftIsFree" and parameters will be names horizontal, 
        /// vertical and progress
        /// </param>
        /// <returns></returns>
        public bool SendEvent(string evnName, object evnData)
        {
            // evnName is inserted between single quotes unescaped, so it must not contain a quote;
            // the data goes in as a JSON literal.
            string evnDataStr = JsonSerializer.Serialize(evnData, new JsonSerializerOptions() { WriteIndented = false });
            string jvScript = "window.InvPostMsg('" + evnName + "', " + evnDataStr + ")";
            return Browser.ExecuteJavaScriptAsync(jvScript);
        }

        /// <summary>
        /// Prepare to load first page of customized dialog and save initial data to show
        /// </summary>
        /// <param name="pageName">HTML page in resource</param>
        /// <param name="queryParams">Options in URL for HTML page</param>
        /// <param name="initData">Initial data, you will get it on first load in getInitData</param>
        public void SetStartPage(string pageName, string queryParams, InitDataType initData)
        {
            // Only stored; Form_Load loads it, so this has to be called before the form is shown.
            mPageName = pageName;
            mQueryParams = queryParams;
            this.HostObject.AddPageData(mPageName, initData);
        }

        public void ShowPage(string pageName, string queryParams, InitDataType initData)
        {
            this.HostObject.AddPageData(pageName, initData);
            ShowPage(pageName, queryParams);
        }

        public void ShowPage(string pageName, string queryParams)
        {
            // Example: "import" with "a=1" loads "import.html?a=1" from the resource package.
            string url = pageName + ".html";
            if (queryParams != null)
            {
                url += "?" + queryParams;
            }
            Browser.LoadCustomSchemeFile(url, ECustomScheme.ecsXinv, mDlgsName + ".dlgs");
        }
    }
}
