/*
 * Keeps client-side settings and account state for the static BasePubs class, mostly as name/value
 * rows in the local T_BZ_Var table read and written through string-built SQL with SqlEscape. The
 * setting helpers, client version getters, service-URL loader and city-domain lookup all share
 * that table, and per-account keys are formed by prefixing Account.UserNo. Account details come
 * from HouseManager into the shared accountInfo field and are read back through AccountInfos().
 * Other parts fetch editor resource files into the drive root, log in to sites through a
 * WebBrowser on the UI context and read its cookies, report feature use to the server, parse
 * building-mapping XML, and copy server buildings into the local database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Xml;
using System.Net;
using ClientModel;
using PubFunction;
using ClientDAL;
using ServerModel;
using HttpClientModel;
using Timer = System.Windows.Forms.Timer;

namespace ClientService
{
    /// <summary>
    /// 基础配置 仓储业务
    /// </summary>
    public static partial class BasePubs
    {
        #region 通用接口,单例有效 客户ID,输入客户端版本配置,后台客户端版本信息配置

        /// <summary>
        /// Only fckstyles.xml is checked as the marker for the whole editor resource set; when it
        /// is missing, every file is fetched again, and any error is logged rather than thrown.
        /// </summary>
        public static void initFckDialogRes()
        {
            try
            {

                // Path.GetPathRoot gives the drive root of the application directory, so for a
                // base of C:\App\bin\ the marker path is C:\newfckeditor/fckeditor/fckstyles.xml
                // rather than a path under bin.
                string filename = Path.Combine(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory), "newfckeditor/fckeditor/fckstyles.xml");
                if (!File.Exists(filename))
                {
                    buildFckFile();
                }
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
            }

        }

        /// <summary>
        /// Returns the editor page path under the same drive root that buildFckFile writes to; it
        /// does not check whether the page exists.
        /// </summary>
        public static String GetLocalFck()
        {

            string filename = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);
            string retpath = Path.Combine(filename, "newfckeditor/FckEditPage.html");

            return retpath;
        }

        /// <summary>
        /// Fetches each editor resource one after another with a single shared WebClient, writing
        /// it to the same relative path under the drive root as it has on the remote site.
        /// </summary>
        private static void buildFckFile()
        {
            WebClient wc = new WebClient();
            string basedir = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);
            // Each call is independent: a file that fails after its retries is logged inside
            // downFckFile and the next file is still attempted.
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/fckeditor.html", Path.Combine(basedir, "newfckeditor/fckeditor/editor/fckeditor.html"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/js/fckeditorcode_ie.js", Path.Combine(basedir, "newfckeditor/fckeditor/editor/js/fckeditorcode_ie.js"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/fckconfig.js", Path.Combine(basedir, "newfckeditor/fckeditor/fckconfig.js"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/skins/default/fck_editor.css", Path.Combine(basedir, "newfckeditor/fckeditor/editor/skins/default/fck_editor.css"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/lang/zh-cn.js", Path.Combine(basedir, "newfckeditor/fckeditor/editor/lang/zh-cn.js"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/images/spacer.gif", Path.Combine(basedir, "newfckeditor/fckeditor/editor/images/spacer.gif"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/skins/default/images/toolbar.expand.gif", Path.Combine(basedir, "newfckeditor/fckeditor/editor/skins/default/images/toolbar.expand.gif"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/skins/default/images/toolbar.collapse.gif", Path.Combine(basedir, "newfckeditor/fckeditor/editor/skins/default/images/toolbar.collapse.gif"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/skins/default/images/toolbar.start.gif", Path.Combine(basedir, "newfckeditor/fckeditor/editor/skins/default/images/toolbar.start.gif"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/skins/default/images/toolbar.buttonarrow.gif", Path.Combine(basedir, "newfckeditor/fckeditor/editor/skins/default/images/toolbar.buttonarrow.gif"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/skins/default/fck_strip.gif", Path.Combine(basedir, "newfckeditor/fckeditor/editor/skins/default/fck_strip.gif"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/css/fck_editorarea.css", Path.Combine(basedir, "newfckeditor/fckeditor/editor/css/fck_editorarea.css"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/fckstyles.xml", Path.Combine(basedir, "newfckeditor/fckeditor/fckstyles.xml"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/fckdialog.html", Path.Combine(basedir, "newfckeditor/fckeditor/editor/fckdialog.html"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/skins/default/fck_dialog.css", Path.Combine(basedir, "newfckeditor/fckeditor/editor/skins/default/fck_dialog.css"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/skins/default/images/dialog.sides.png", Path.Combine(basedir, "newfckeditor/fckeditor/editor/skins/default/images/dialog.sides.png"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/skins/default/images/sprites.png", Path.Combine(basedir, "newfckeditor/fckeditor/editor/skins/default/images/sprites.png"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/dialog/fck_colorselector.html", Path.Combine(basedir, "newfckeditor/fckeditor/editor/dialog/fck_colorselector.html"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/dialog/common/fck_dialog_common.js", Path.Combine(basedir, "newfckeditor/fckeditor/editor/dialog/common/fck_dialog_common.js"));
            downFckFile(wc, "http://www.talnelio.com/newfckeditor/fckeditor/editor/dialog/fck_listprop.html", Path.Combine(basedir, "newfckeditor/fckeditor/editor/dialog/fck_listprop.html"));
        }

        /// <summary>
        /// Writes the downloaded bytes to disk, creating the directory chain first because the
        /// nested editor folders usually do not exist on a fresh machine.
        /// </summary>
        private static void saveFckFile(string fullpath, Byte[] sourceBrinary)
        {

            try
            {
                string dirName = Path.GetDirectoryName(fullpath);
                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }
                // WriteAllBytes replaces any existing file of the same name, so a re-run
                // overwrites stale copies.
                File.WriteAllBytes(fullpath, sourceBrinary);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so downFckFile's loop has already ended by the time a
                // write error happens and no retry follows.
                Functions.WriteErrorLog(ex.ToString());
            }
        }

        /// <summary>
        /// Retries the download up to three times and saves only when data arrives; an exception or
        /// an empty body counts as a failed attempt.
        /// </summary>
        private static void downFckFile(WebClient webClient, string uri, string path)
        {
            int iNum = 3;
            // The post-decrement runs the body for iNum values 3, 2 and 1, giving exactly three
            // attempts before the test sees 0.
            while (iNum-- > 0)
            {
                try
                {
                    byte[] rets = webClient.DownloadData(uri);
                    if (rets != null && rets.Length > 0)
                    {
                        saveFckFile(path, rets);
                        // Leaving on the first non-empty response stops further requests once the
                        // file has been saved.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Functions.WriteErrorLog(ex.ToString());
                }
            }
        }

        #endregion

        #region 设置全局变量

        /// <summary>
        /// 设置全局变量 字符型 客户端使用 [VarName, VarValue]
        /// </summary>
        /// <param name="VarName">键名称</param>
        /// <param name="VarValue">键值</param>
        public static void SetGlobol(string VarName, string VarValue)
        {
            // Checks for an existing row first so each VarName keeps a single row; SqlEscape
            // doubles any quote in the name so the literal stays intact.
            string sqlExist = "select count(VarName) from T_BZ_Var where VarName='" + SqlEscape(VarName) + "'";
            if (!DbHelperOleDb.Exists(sqlExist))
            {
                // The insert has no column list, so it depends on T_BZ_Var having VarName then
                // VarValue as its only columns in that order.
                string sqlInsert = "insert into T_BZ_Var values('" + SqlEscape(VarName) + "','" + SqlEscape(VarValue) + "')";
                DbHelperOleDb.ExecuteSql(sqlInsert);
            }
            else
            {

                string sqlUpdate = "update  T_BZ_Var set VarValue='" + SqlEscape(VarValue) + "' where VarName='" + SqlEscape(VarName) + "'";
                DbHelperOleDb.ExecuteSql(sqlUpdate);
            }
        }
        /// <summary>
        /// 设置全局变量 数字型 客户端使用 [VarName, VarValue]
        /// </summary>
        /// <param name="VarName">键名称</param>
        /// <param name="VarValue">键值</param>
        public static void SetGlobol(string VarName, int VarValue)
        {
            // Concatenation with an empty string turns the number into its decimal text, for
            // example 42 becomes "42".
            SetGlobol(VarName, VarValue + "");
        }
        /// <summary>
        /// 设置全局变量 布尔型 客户端使用 [VarName, VarValue]
        /// </summary>
        /// <param name="VarName">键名称</param>
        /// <param name="VarValue">键值</param>
        public static void SetGlobol(string VarName, bool VarValue)
        {
            // Booleans are stored as "1" or "0", the form GetGlobolBoolean reads back.
            SetGlobol(VarName, VarValue ? "1" : "0");
        }
        /// <summary>
        /// 获取全局变量 字符串型 客户端使用 [VarName, VarValue]
        /// </summary>
        /// <param name="VarName">键名称</param>
        /// <param name="Default">默认值</param>
        public static string GetGlobolString(string VarName, string Default)
        {
            // Returns Default when no row exists, because Rows[0] then throws and the catch takes
            // over; a stored empty value is returned as "".
            string ret = "";
            string strSql = "select VarValue from T_BZ_Var where VarName='" + SqlEscape(VarName) + "' ";
            DataTable dtGol = DbHelperOleDb.GetDataTable(strSql);
            try
            {
                // Convert.ToString turns a DBNull value into an empty string rather than throwing.
                ret = Convert.ToString(dtGol.Rows[0][0]);
            }
            catch (Exception)
            {
                ret = Default;
            }
            return ret;
        }

        /// <summary>
        /// 获取全局变量 数字型 客户端使用 [VarName, VarValue]
        /// </summary>
        /// <param name="VarName">键名称</param>
        /// <param name="Default">默认值</param>
        public static int GetGlobolInt32(string VarName, int Default)
        {
            int ret = Default;
            // Asking for "" as the default means a missing row and a stored empty value both end
            // at the early return with Default.
            string retString = GetGlobolString(VarName, "");
            if (retString == "")
            {
                return ret;
            }
            try
            {
                // Text that is not a valid Int32, such as "abc" or a value beyond the Int32 range,
                // throws here and leaves ret at Default.
                ret = Convert.ToInt32(retString);
            }
            catch { }
            return ret;
        }
        /// <summary>
        /// 获取全局变量 布尔型 客户端使用 [VarName, VarValue]
        /// </summary>
        /// <param name="VarName">键名称</param>
        /// <param name="Default">默认值</param>
        public static bool GetGlobolBoolean(string VarName, bool Default)
        {
            bool ret = Default;
            // A missing or empty value returns Default through the same empty-string check as the
            // integer reader.
            string retString = GetGlobolString(VarName, "");
            if (retString == "")
            {
                return ret;
            }
            try
            {
                // Only the exact text "0" reads as false; "1", "true" and even "false" all read as
                // true.
                ret = retString == "0" ? false : true;
            }
            catch { };

            return ret;
        }

        #endregion

        /// <summary>
        /// 获取服务器对应模块版本
        /// </summary>
        public static List<IServerService.VerItem> GetServerVer(string Name)
        {
            // Returns null when the shared Ver object or its Item list is absent; otherwise
            // FindAll returns a list, empty when no item's Name equals the trimmed argument.
            if (Ver != null && Ver.Item != null)
            {
                // Only the argument is trimmed, so a stored item name with surrounding spaces
                // never matches.
                List<IServerService.VerItem> ret = Ver.Item.FindAll(c => c.Name == Name.Trim());
                if (ret != null) return ret;
            }
            return null;
        }

        /// <summary>
        /// 获取服务器线上对应模块版本
        /// </summary>
        public static List<IServerService.VerItem> GetServerRelaseVer(string Name)
        {
            // Same lookup as GetServerVer but against the shared RelaseVer data.
            if (RelaseVer != null && RelaseVer.Item != null)
            {
                List<IServerService.VerItem> ret = RelaseVer.Item.FindAll(c => c.Name == Name.Trim());
                if (ret != null) return ret;
            }
            return null;
        }
        /// <summary>
        /// 获取客户端模块版本
        /// </summary>
        public static string GetClientVer(string Name, string DefaultValue)
        {
            // A null or empty name is rejected up front; the lookup below trims it before
            // filtering on VarName.
            if (string.IsNullOrEmpty(Name))
            {
                throw new Exception("指定的名称不能为空!");
            }
            ClientDAL.T_BZ_Var BLL = new ClientDAL.T_BZ_Var();
            // The DAL GetList call receives only a where fragment, with the quote-escaped name
            // embedded as a literal.
            DataSet ds = BLL.GetList(" VarName='" + SqlEscape(Name.Trim()) + "'");
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                // Appending "" turns a DBNull VarValue into an empty string instead of throwing.
                return dt.Rows[0]["VarValue"] + "";
            }
            else
            {
                // When no row exists, DefaultValue is saved under the name so later reads and
                // UpdateClientVer find it, and DefaultValue is returned.
                ClientModel.T_BZ_Var after = new ClientModel.T_BZ_Var();
                after.VarName = Name;
                after.VarValue = DefaultValue;
                BLL.Add(after);
            }
            return DefaultValue;
        }

        /// <summary>
        /// 更新客户端模块版本
        /// </summary>
        public static void UpdateClientVer(string Name, string Value)
        {
            // Builds a model with the new value and hands it to the DAL Update; this method adds
            // no row itself, and GetClientVer is the method here that creates one.
            if (string.IsNullOrEmpty(Name))
            {
                throw new Exception("指定的名称不能为空!");
            }
            ClientModel.T_BZ_Var model = new ClientModel.T_BZ_Var();
            model.VarName = Name;
            model.VarValue = Value;
            ClientDAL.T_BZ_Var BLL = new ClientDAL.T_BZ_Var();
            BLL.Update(model);
        }


        #region 功能统计
        /// <summary>
        /// 功能统计
        /// </summary>
        /// <param name="Content"></param>
        /// <param name="emFS"></param>
        /// <param name="Remark1"></param>
        /// <param name="Remark2"></param>
        /// <param name="Remark3"></param>
        /// <param name="SiteId"></param>
        public static void FeatureStat(string Content, FeaturesStatus emFS, string Remark1,
            string Remark2, string Remark3, long SiteId)
        {
            // Sends at most one feature record per enabled period: the shared BoolFeaturesStatus
            // flag must be true, and it is cleared after a successful send.
            try
            {
                // FeaturesStatus.NONE switches the flag on, so a call with NONE always sends its
                // record.
                if (emFS == FeaturesStatus.NONE)
                {
                    BoolFeaturesStatus = true;
                }
                if (BoolFeaturesStatus)
                {
                    ServerModel.T_BZ_FeatureStat FS = new ServerModel.T_BZ_FeatureStat();
                    // Customer.City must hold a numeric value; otherwise Convert.ToInt64 throws
                    // and the catch below only logs it.
                    FS.CityId = Convert.ToInt64(Customer.City);
                    FS.Content = Content;
                    FS.CreateTime = DateTime.Now;
                    FS.CustId = CustId;
                    FS.FeatureStatType = emFS;
                    FS.Remark1 = Remark1;
                    FS.Remark2 = Remark2;
                    FS.Remark3 = Remark3;
                    FS.Siteid = SiteId;
                    HouseManager.InsertHouseFeatureStat(Account, new ServerModel.T_BZ_FeatureStat[] { FS });
                    // The flag is cleared only after the insert call returns; if the insert
                    // throws, it stays true and the next call sends again.
                    BoolFeaturesStatus = false;
                }
            }
            catch (Exception ex1)
            {
                Functions.WriteErrorLog(ex1.ToString());
            }
        }

        #endregion

        #region 登录处理
        /// <summary>
        /// 登录使用webBrower,提交登录和登录code
        /// </summary>
        /// <param name="loginUrl"></param>
        /// <param name="userName"></param>
        /// <param name="userPass"></param>
        /// <param name="loginCode"></param>
        /// <param name="loginCodeCookie"></param>
        /// <returns></returns>
        public static string SiteLoginUseWebBrower(string loginUrl, IServerService.TextValuePair<string, string> userName,
                                                   IServerService.TextValuePair<string, string> userPass,
                                                   IServerService.TextValuePair<string, string> loginCode,
                                                   IServerService.TextValuePair<string, string> submitPair,
                                                   IServerService.TextValuePair<string, string> loginCodeCookie,
                                                   string loginCookieUrl,
                                                   Func<object, object> loginUrlCompletedFun
            )
        {
            // Fills and submits a login form in a hidden WebBrowser and then returns the cookies
            // the system cookie store holds for loginUrl, or "" on failure.
            string retStr = string.Empty;
            try
            {
                // The login-code cookie is written before the page loads so the site sees it on
                // its first request; an absent cookie URL falls back to loginUrl.
                if (loginCodeCookie != null)
                {
                    var _loginCookieUrl = loginCookieUrl ?? "";
                    if (string.IsNullOrEmpty(_loginCookieUrl)) _loginCookieUrl = loginUrl;
                    InternetSetCookie(_loginCookieUrl, loginCodeCookie.Text, loginCodeCookie.Value);
                }


                // The lock allows only one login at a time from this class, so concurrent callers
                // cannot interleave cookie writes and form submissions.
                lock (_lockWebObj)
                {
                    //线程中创建
                    if (MainSynchron != null)
                    {
                        // SynchronizationContext.Send runs the delegate on the captured UI context
                        // and blocks until it finishes, so the form is submitted before the cookie
                        // read below; WinForms controls need to be created on that thread.
                        MainSynchron.Send(new SendOrPostCallback((obj) =>
                        {
                            try
                            {
                                WebBrowser webBrowserLogin = new WebBrowser();
                                webBrowserLogin.Navigate(loginUrl);


                                //防止document对象为空
                                DateTime waitEnd = DateTime.Now.AddSeconds(60);
                                // Waits up to 60 seconds for the page to finish loading while
                                // DoEvents keeps the message loop running; on timeout it goes on
                                // anyway.
                                while (webBrowserLogin.ReadyState != WebBrowserReadyState.Complete && DateTime.Now < waitEnd)
                                {
                                    Application.DoEvents();
                                    Thread.Sleep(10);
                                }

                                //访问进入登录页面的时候,用于处理Cookie设置问题
                                if (loginUrlCompletedFun != null)
                                {
                                    // The callback receives the WebBrowser itself, letting a
                                    // caller adjust the loaded page or its cookies before the
                                    // fields are filled.
                                    loginUrlCompletedFun.Invoke(webBrowserLogin);
                                }

                                // For each pair, Text is the element id and Value is the value
                                // written; a null pair leaves that field untouched.
                                if (userName != null)
                                    webBrowserLogin.Document.GetElementById(userName.Text).SetAttribute("value", userName.Value);
                                if (userPass != null)
                                    webBrowserLogin.Document.GetElementById(userPass.Text).SetAttribute("value", userPass.Value);
                                if (loginCode != null)
                                    webBrowserLogin.Document.GetElementById(loginCode.Text).SetAttribute("value", loginCode.Value);

                                // submitPair.Text is the id of the submit element and
                                // submitPair.Value the member invoked on it, for example a click.
                                webBrowserLogin.Document.GetElementById(submitPair.Text).InvokeMember(submitPair.Value);

                            }
                            catch (Exception ex)
                            {
                                Functions.WriteErrorLog(ex.ToString());
                            }
                        }), null);
                    }
                }


                // The 300 ms pause gives the submitted request time to set its cookies before they
                // are read.
                Thread.Sleep(300);

                // The buffer starts at 2048 characters and nDataSize is passed by reference to
                // InternetGetCookie; when the call reports failure, "" is returned.
                int nDataSize = 2048;
                StringBuilder sbCookie = new StringBuilder(nDataSize);
                bool retCookie = InternetGetCookie(loginUrl, null, sbCookie, ref nDataSize);
                if (retCookie)
                {
                    retStr = sbCookie.ToString();
                }
                return retStr;

            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return "";
            }
        }
        #endregion

        #region 获取帐号

        /// <summary>
        /// 获取账户信息
        /// </summary>
        /// <returns></returns>
        static AccountInfo GetAccountInfo()
        {
            // Returns the account details only when the server reports OK; any other result or an
            // exception gives null.
            AccountInfo ret = null;
            try
            {
                IServerService.RowResult<AccountInfo> r = HouseManager.GetAccountInfo(Account);
                if (r.OperResult == IServerService.OperResultEnum.OK)
                {
                    ret = r.Obj;

                }
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
            }

            return ret;
        }

        /// <summary>
        /// 重新获取wcf形式的账户信息
        /// </summary>
        public static void ReGetAccountInfo()
        {
            // Refreshes the shared accountInfo field with a new server copy, or null if the fetch
            // failed.
            accountInfo = GetAccountInfo();
        }
        #endregion

        #region 获取账户中的具体信息
        /// <summary>
        /// 获取帐户到期时间
        /// </summary>
        /// <returns></returns>
        public static int GetAccountEndDay()
        {
            int iRet = 0;
            try
            {
                // The server's day count is shifted by one, so an IntEndDay of 29 is reported as
                // 30; 0 is returned if reading the account fails.
                iRet = AccountInfos().IntEndDay + 1;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
            }
            return iRet;
        }

        /// <summary>
        /// 获取账户类型
        /// </summary>
        /// <returns></returns>
        public static AccountByType GetAccountType()
        {
            AccountByType ret = AccountByType.NULL;
            try
            {
                // Falls back to AccountByType.NULL when the account cannot be read.
                ret = AccountInfos().AccountTypeEnum;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
            }
            return ret;
        }

        /// <summary>
        /// 获取账户头像
        /// </summary>
        /// <returns></returns>
        public static string GetAccountHerdUrl()
        {
            string strHerdUrl = string.Empty;
            try
            {
                strHerdUrl = AccountInfos().StrHerdUrl;

            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
            }

            // Both a failed read and an empty stored URL fall back to the bundled default avatar
            // path.
            if (string.IsNullOrEmpty(strHerdUrl))
            {
                strHerdUrl = @"Content\images\default_Avatar.png";
            }

            return strHerdUrl;
        }

        /// <summary>
        /// 获取账户升级类型
        /// </summary>
        /// <returns></returns>
        public static AccountUpgradeEnum GetAccountUpgradeEnum()
        {
            // Falls back to NEWUSER when the account cannot be read.
            AccountUpgradeEnum ret = AccountUpgradeEnum.NEWUSER;
            try
            {
                ret = AccountInfos().UpgradeTypeEnum;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
            }
            return ret;
        }

        /// <summary>
        /// 获取账户中的Remark2
        /// </summary>
        /// <returns></returns>
        public static string GetAccountRemark2()
        {
            // There is no try block here, so any exception from AccountInfos() reaches the caller.
            return BasePubs.AccountInfos().Remark2;
        }

        /// <summary>
        /// 获取账户功能点信息
        /// </summary>
        /// <param name="fs">功能类型</param>
        /// <returns></returns>
        public static FeaturesNum GetAccountFeatures(FeaturesStatus fs)
        {
            // A fresh FeaturesNum is returned when reading the account throws before the lookup;
            // if no entry matches fs, Find yields null, the next line throws, and null is
            // returned.
            FeaturesNum ret = new FeaturesNum();
            try
            {
                List<FeaturesNum> fsList = AccountInfos().FeaturesNumList;
                if (fsList != null) fsList.Find(c => c.FeaturesStatusEnum == FeaturesStatus.CREATEHOUSE);
                ret = fsList.Find(f => f.FeaturesStatusEnum == fs);
                // Negative counts are clamped to 0 on the shared list entry itself, so the account
                // data held in memory changes too.
                if (ret.FeaturesNums <= 0)
                {
                    ret.FeaturesNums = 0;
                }
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
            }
            return ret;
        }

        /// <summary>
        /// 插入客户操作记录
        /// </summary>
        /// <param name="featuresStatus"></param>
        /// <param name="remark">
        /// 发房脚本:null
        /// 托管脚本:脚本名
        /// </param>
        /// <returns></returns>
        public static FeaturesNum InsertCustomerOper(FeaturesStatus featuresStatus, String remark, String remark2)
        {
            // Lowers the remaining count for the feature on the entry held in memory, then sends
            // an operation record to the server; the entry is returned, or null if anything fails.
            FeaturesNum ret = null;
            try
            {
                List<FeaturesNum> numList = AccountInfos().FeaturesNumList;
                ret = numList.Find(f => f.FeaturesStatusEnum == featuresStatus);

                // The decrement takes effect locally before the server call, so the count stays
                // lowered even when the insert below throws.
                ret.FeaturesNums -= 1;

                //插入客户记录operations
                ServerModel.T_BZ_CustomerOper co = new ServerModel.T_BZ_CustomerOper();
                co.CustOperType = (int)featuresStatus;
                // RecordStates takes the shared boolCustomerOper value in force at the time of the
                // call.
                co.RecordStates = boolCustomerOper;
                co.Remark = remark;
                co.Remark2 = remark2;
                HouseManager.InsertCustomerOper(Account, new ServerModel.T_BZ_CustomerOper[] { co });

            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());

            }
            return ret;
        }

        #endregion


        /// <summary>
        /// 获取指定url路径的页面Html(主要处理中文编码)
        /// </summary>
        /// <param name="Url">页面所在路径(即网址)</param>
        /// <param name="en">页面采用的编码</param>
        public static string DownHtmlByUrl(HttpClientModel.PostData pd, string Url, Encoding en)
        {
            // Posts to Url and decodes the response with the given encoding, returning "" when
            // nothing came back.
            byte[] sResult = null;
            string strcookie = string.Empty;

            //网络不好的情况下重试
            int _rCount = 3;
            // The pre-decrement test sees 2 and then 1, so UploadData runs at most twice; a
            // non-null response ends the loop early.
            while ((_rCount = _rCount - 1) > 0)
            {
                pd.UploadData(Url, ("post"), ref sResult, ref strcookie);
                if (sResult != null) break;
            }

            if (sResult != null && sResult.Length > 0)
            {
                // The caller's encoding matters for pages that are not UTF-8, such as Chinese
                // pages in GB2312.
                return en.GetString(sResult);
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 返回配置卡文件
        /// </summary>
        /// <param name="sites">已存在的站点列表</param>
        /// <returns></returns>
        private static String[] SearchConfigCard(List<ClientModel.T_BZ_Sites> sites)
        {
            // Returns the ConfigCard values of sites that are not among the files found in
            // ConfigPath, including sites with an empty ConfigCard.
            String[] ConfigCard = null;
            if (Directory.Exists(ConfigPath))
            {
                ConfigCard = Directory.GetFiles(ConfigPath);
            }
            List<string> nfiles = new List<string>();
            bool existInSite;
            foreach (ClientModel.T_BZ_Sites site in sites)
            {
                existInSite = false;
                if (site != null && !string.IsNullOrEmpty(site.ConfigCard) && ConfigCard != null)
                {
                    foreach (string file in ConfigCard)
                    {
                        // The match is an exact string comparison against full paths from
                        // Directory.GetFiles, so the stored value must be that same full path.
                        if (file == site.ConfigCard)
                        {
                            existInSite = true;
                        }
                    }
                }
                if (!existInSite)
                {
                    nfiles.Add(site.ConfigCard);
                }
            }

            return nfiles.ToArray();

        }

        #region 功能版本更新接口
        /// <summary>
        /// 获取所有功能版本列表
        /// </summary>
        /// <returns></returns>
        public static string GetNativeVer()
        {
            // Produces a text of the form -[(Name_Value)...], for example
            // -[(PublisherAssitant_1.2)], listing the assistant version and this account's
            // config-card, building and sync XML versions in database order.
            String retXML = "-[";
            // The three account-specific keys are formed as UserNo plus a suffix, the same naming
            // the service URL keys use.
            String sql = "select VarName,VarValue from T_BZ_Var where VarName='PublisherAssitant' or VarName='" + SqlEscape(Account.UserNo) + "_ConfigCard' or VarName='" + SqlEscape(Account.UserNo) + "_BuildingXML' or VarName='" + SqlEscape(Account.UserNo) + "_SynchXML'";
            T_ObejctBaseFun base_fun = new T_ObejctBaseFun();
            DataSet ds = base_fun.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            String _stack = "";
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    _stack += ("(" + dr["VarName"] + "_" + dr["VarValue"] + ")");
                }
            }
            retXML += _stack;
            retXML += "]";
            return retXML;
        }

        #endregion

        #region 服务器地址读取
        /// <summary>
        /// 从本地配置读取服务器地址,如果没有本地服务器地址信息,则主动读取并保存于本地数据库中
        /// </summary>
        /// <returns></returns>
        public static IServerService.RowResult<String> SetServiceUrl()
        {
            // The result starts as EXCEPTION and is set to OK only when all three stored URLs are
            // found.
            IServerService.RowResult<String> rr = new IServerService.RowResult<String>();
            rr.OperResult = IServerService.OperResultEnum.EXCEPTION;
            string _acc = Account.UserNo;
            bool needReadNew = true;
            // Each account keeps its own three address rows, named by prefixing the user number.
            string _varBaseServiceUrl = _acc + "BaseServiceUrl";
            string _varHouseServiceUrl = _acc + "HouseServiceUrl";
            string _varSiteServiceUrl = _acc + "SiteServiceUrl";
            string sqlCommand = "select VarName,VarValue  from T_BZ_Var where VarName in('" + SqlEscape(_varBaseServiceUrl) + "','" + SqlEscape(_varHouseServiceUrl) + "','" + SqlEscape(_varSiteServiceUrl) + "')";
            T_ObejctBaseFun base_fun = new T_ObejctBaseFun();
            DataSet _rus = base_fun.GetDataSet(sqlCommand);
            DataTable _rut = _rus.Tables[0];
            // Exactly three rows are required; a partial set, or extra rows for the same names,
            // makes the code fetch fresh addresses instead.
            if (_rut != null && _rut.Rows.Count == 3)
            {
                String _k;
                String _v;
                foreach (DataRow _ro in _rut.Rows)
                {
                    _k = (_ro["VarName"] + "");
                    _v = (_ro["VarValue"] + "");
                    rr.OperResult = IServerService.OperResultEnum.OK;
                    if (_k == _varBaseServiceUrl)
                    {
                        Service.SetBaseServiceUrl(_v);
                    }
                    else if (_k == _varHouseServiceUrl)
                    {
                        Service.SetHouseServiceUrl(_v);
                    }
                    else if (_k == _varSiteServiceUrl)
                    {
                        Service.SetSiteServiceUrl(_v);
                    }

                }
                //连接是否可用
                bool checkConnecting = conntectionBaseService();
                needReadNew = !checkConnecting;
            }
            if (needReadNew)
            {
                //从远程取得Url和Service配置
                rr = ResetServiceUrl(_acc);
            }
            return rr;
        }

        /// <summary>
        /// 重置连接字符串
        /// </summary>
        /// <param name="acc"></param>
        /// <returns></returns>
        public static IServerService.RowResult<String> ResetServiceUrl(String acc)
        {
            // Replaces this account's stored service addresses with the ones reported by the
            // master service and returns the master's result.
            string _varBaseServiceUrl = acc + "BaseServiceUrl";
            string _varHouseServiceUrl = acc + "HouseServiceUrl";
            string _varSiteServiceUrl = acc + "SiteServiceUrl";
            IServerService.RowResult<String> rr = new IServerService.RowResult<String>();
            T_ObejctBaseFun base_fun = new T_ObejctBaseFun();
            try
            {
                // Deleting first keeps each key to one row when the inserts below run; a failed
                // delete is only logged.
                string sql = "delete from  T_BZ_Var where  VarName in('" + SqlEscape(_varBaseServiceUrl) + "','" + SqlEscape(_varHouseServiceUrl) + "','" + SqlEscape(_varSiteServiceUrl) + "')";
                base_fun.ExecSql(sql);
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
            }

            IServerService.RowResult<String> _ar = Service.GetServiceAddressFromMaster(Account);
            rr.OperResult = _ar.OperResult;
            rr.Message = _ar.Message;
            rr.Obj = _ar.Obj;
            // The addresses are saved only on an OK result; otherwise the keys stay deleted and
            // the next SetServiceUrl call fetches again.
            if (_ar.OperResult == IServerService.OperResultEnum.OK)
            {
                // The values saved are those now held in Service's address properties, not the
                // result object.
                string insertSql = "insert into T_BZ_Var(VarName,VarValue) values('" + SqlEscape(_varBaseServiceUrl) + "','" + SqlEscape(Service.BaseServiceAddr) + "')";
                base_fun.ExecSql(insertSql);

                insertSql = "insert into T_BZ_Var(VarName,VarValue) values('" + SqlEscape(_varHouseServiceUrl) + "','" + SqlEscape(Service.HouseServiceAddr) + "')";
                base_fun.ExecSql(insertSql);

                insertSql = "insert into T_BZ_Var(VarName,VarValue) values('" + SqlEscape(_varSiteServiceUrl) + "','" + SqlEscape(Service.SiteServiceAddr) + "')";
                base_fun.ExecSql(insertSql);
            }
            return rr;
        }
        #endregion
        /// <summary>
        /// 获取服务器域名，用于判断客户端联网
        /// </summary>
        /// <returns></returns>
        public static string GetCityDomain()
        {
            // Resolves the account's city domain through the stored row, Customer.CityDomain and
            // the server in that order, and stores what it finds.
            string cityDomain = "";
            string _acc = Account.UserNo;
            string _varCityDomain = _acc + "CityDomain";
            string sqlCommand = "select VarValue  from T_BZ_Var where VarName='" + SqlEscape(_varCityDomain) + "'";
            T_ObejctBaseFun base_fun = new T_ObejctBaseFun();
            DataSet _rus = base_fun.GetDataSet(sqlCommand);
            DataTable _rut = _rus.Tables[0];
            if (_rut != null && _rut.Rows.Count > 0)
            {
                cityDomain = (_rut.Rows[0]["VarValue"] + "");
                // A row exists but is empty: it is refilled from the customer record or the
                // server, updated in place and returned.
                if (string.IsNullOrEmpty(cityDomain))
                {
                    cityDomain = Customer.CityDomain;
                    if (string.IsNullOrEmpty(cityDomain))
                    {
                        cityDomain = GetCityDomainFormServer();
                    }

                    string sqlUpdate = "update T_BZ_Var set VarValue='" + SqlEscape(cityDomain) + "' where VarName='" + SqlEscape(_varCityDomain) + "'";
                    base_fun.ExecSql(sqlUpdate);

                    return cityDomain;

                }
            }

            // With no row at all, the domain comes from the server and a new row is inserted, even
            // if that value is empty.
            if (string.IsNullOrEmpty(cityDomain))
            {
                cityDomain = GetCityDomainFormServer();

                string insertSql = "insert into T_BZ_Var(VarName,VarValue) values('" + SqlEscape(_varCityDomain) + "','" + SqlEscape(cityDomain) + "')";
                base_fun.ExecSql(insertSql);
            }

            return cityDomain;
        }

        /// <summary>
        /// 根据系统楼宇Id获取发同城楼宇Id
        /// </summary>
        /// <param name="buildingId">楼宇Id</param>
        /// <returns>楼宇发同城Id</returns>
        public static long GetFtBuildingId(long buildingId)
        {
            // Non-positive ids return 0 without a query.
            if (buildingId > 0)
            {
                T_ObejctBaseFun base_fun = new T_ObejctBaseFun();
                // RegionCode is matched by prefix with the customer's city, so a city value of
                // 3101 matches region 310115 but not 3201.
                string strSql = "select FtBuildingId from T_BZ_Building where BuildingID=" + buildingId + " and RegionCode like '" + SqlEscape(Customer.City + "") + "%'";
                DataSet ds = base_fun.GetDataSet(strSql);
                DataTable dt = ds.Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    string stringBuildingId = dr["FtBuildingId"] + "";
                    long longBuildingId = 0;
                    // TryParse leaves 0 for a null or non-numeric FtBuildingId, so 0 also means no
                    // mapping.
                    long.TryParse(stringBuildingId, out longBuildingId);
                    return longBuildingId;
                }
            }
            return 0;
        }
        #region Mac

        /// <summary>
        /// 获取物理地址
        /// </summary>
        ///<returns>网卡地址</returns>
        public static string GetMacAddress()
        {
            // Returns the MAC address for the first address of the local host as six
            // colon-separated hex bytes, or "" when that address is not dotted IPv4 or the ARP
            // call fails.
            string physicalAddress = "";
            try
            {
                // The pattern accepts only dotted IPv4 text, so an IPv6 first address skips the
                // lookup and gives "".
                string strIpPattern = @"^\d+\.\d+\.\d+\.\d+$";

                IPHostEntry localHost = Dns.GetHostEntry(Dns.GetHostName());

                IPAddress localAddr = localHost.AddressList[0];

                string strIpAddress = localAddr.ToString();

                Regex rexIp = new Regex(strIpPattern);

                if (rexIp.IsMatch(strIpAddress))
                {

                    int iRemoteIP = inet_addr(strIpAddress);
                    int[] macAddr = new int[2];
                    int nLength = 6;


                    // SendARP fills the two ints with up to six address bytes and returns 0 on
                    // success.
                    int res = SendARP(iRemoteIP, 0, ref macAddr[0], ref nLength);

                    if (res == 0)
                    {
                        byte[] bytes = new byte[8];
                        // The bytes are taken low byte first: macAddr[0] gives bytes 0 to 3 and
                        // macAddr[1] gives bytes 4 and 5, matching the order the six bytes sit in
                        // memory.
                        bytes[5] = (byte)(macAddr[1] >> 8);
                        bytes[4] = (byte)macAddr[1];
                        bytes[3] = (byte)(macAddr[0] >> 24);
                        bytes[2] = (byte)(macAddr[0] >> 16);
                        bytes[1] = (byte)(macAddr[0] >> 8);
                        bytes[0] = (byte)macAddr[0];

                        StringBuilder strMac = new StringBuilder();
                        for (int i = 0; i < 6; i++)
                        {
                            if (i > 0)
                                strMac.Append(":");

                            // Each byte is printed as two upper-case hex digits, giving for
                            // example 00:1A:2B:3C:4D:5E.
                            strMac.Append(bytes[i].ToString("X2"));
                        }
                        physicalAddress = strMac.ToString();

                    }

                }
                return physicalAddress;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return "";
            }

        }
        #endregion

        #region 连接各种WCF测试处理
        /// <summary>
        /// Reports true only when the base service's Connection call returns OK; any other result
        /// is logged and gives false, as does an exception.
        /// </summary>
        private static bool conntectionBaseService()
        {
            try
            {
                IServerService.RowResult<Boolean> res = Service.BaseService.Connection();
                if (res != null)
                {
                    if (res.OperResult == IServerService.OperResultEnum.OK)
                    {
                        return true;
                    }
                    else
                    {
                        Functions.WriteErrorLog(res.Message);
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return false;
            }

        }

        #endregion

        #region Site楼宇库对象匹配
        /// <summary>
        /// Reads forward from an Item element, keeping the last element name seen so each text node
        /// is assigned to the matching field.
        /// </summary>
        private static IServerService.BuildingTran getBuildingTranForXML(XmlTextReader reader)
        {
            IServerService.BuildingTran bt = new IServerService.BuildingTran();
            string txtname = "";
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    txtname = reader.Name;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    if (txtname == "BuildingId")
                    {
                        long bid = 0;
                        // A BuildingId that does not parse becomes 0, which the caller discards.
                        long.TryParse(reader.Value, out bid);
                        bt.BuildingId = bid;
                    }
                    else if (txtname == "SiteBuildingName")
                    {
                        bt.SiteBuildingName = reader.Value;
                    }
                    else if (txtname == "SiteBuildingId")
                    {
                        bt.SiteBuildingId = reader.Value;
                        // The item is returned as soon as SiteBuildingId text is read, so that
                        // element must come after BuildingId and SiteBuildingName within each
                        // Item.
                        return bt;
                    }
                }
            }
            // Null means the document ended before any SiteBuildingId text was found.
            return null;
        }
        /// <summary>
        /// Builds a map from BuildingId to mapping entry from an XML file, or returns null when
        /// reading fails.
        /// </summary>
        private static Dictionary<long, IServerService.BuildingTran> _siteBuildingMapping(string xmlFile)
        {

            try
            {
                Dictionary<long, IServerService.BuildingTran> dictBuildingTran = new Dictionary<long, IServerService.BuildingTran>();
                XmlTextReader reader = new XmlTextReader(xmlFile);
                // A null XmlResolver stops the reader from resolving external resources referenced
                // by the document.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Item")
                        {
                            IServerService.BuildingTran bt = getBuildingTranForXML(reader);
                            if (bt != null && bt.BuildingId > 0)
                            {
                                // Indexer assignment lets a later Item with the same BuildingId
                                // replace an earlier one instead of throwing.
                                dictBuildingTran[bt.BuildingId] = bt;
                            }
                        }
                    }
                }
                return dictBuildingTran;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return null;
            }

        }

        /// <summary>
        /// 判断该站点是否存在楼宇匹配信息
        /// </summary>
        /// <param name="siteId">站点Id</param>
        /// <returns></returns>
        public static bool SiteExistBuildingMapping(long siteId)
        {
            // Returns true only for a site whose Status is 0 and whose BuildingXML is "1" or
            // contains the text "xml"; any exception gives false.
            bool exist = false;
            bool hasStart = false;
            try
            {
                ClientModel.T_BZ_Sites ss = new ClientModel.T_BZ_Sites();
                ClientDAL.T_BZ_Sites sitesDal = new ClientDAL.T_BZ_Sites();
                // The long id goes through its text form to int, so an id beyond the Int32 range
                // throws and ends in the catch.
                ss = sitesDal.GetModel(int.Parse(siteId + ""));

                if (ss.Status == 0)
                {
                    hasStart = true;
                }

                if (hasStart)
                {
                    if (ss.BuildingXML == "1")
                    {
                        exist = true;
                    }
                    else
                    {
                        // IndexOf here is case-sensitive, so ".XML" does not count as a mapping.
                        if (ss.BuildingXML.IndexOf("xml")>-1)
                        {
                            exist = true;
                        }
                    }

                }
                return exist;

            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return exist;
            }

        }
        #endregion

        #region 工具
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns></returns>
        private static string SqlEscape(string value)
        {
            // Doubles each single quote, so O'Neil becomes O''Neil inside a quoted SQL literal;
            // null stays null, which concatenation treats as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 返回站点名称
        /// </summary>
        /// <param name="strName">集合</param>
        /// <returns></returns>
        public static string BackString(string strName)
        {
            // Turns null into an empty string and returns any other value unchanged.
            string strback = "";
            try
            {
                if (strName != null)
                {
                    strback = strName;
                }
                return strback;
            }
            catch
            {
                return strback;
            }
        }

        /// <summary>
        /// 返回时间
        /// </summary>
        /// <param name="strTime">集合</param>
        /// <returns></returns>
        public static DateTime BackDateTime(DateTime strTime)
        {
            // TryParse always assigns its out parameter, so the result is the round-tripped value
            // or DateTime.MinValue, never the 1900 starting value.
            DateTime strback = DateTime.Parse("1900-01-01 00:00:00");
            try
            {
                DateTime.TryParse(strTime.ToString(), out strback);
                return strback;
            }
            catch
            {

                return strback;
            }
        }

        /// <summary>
        /// Fetches one building from the server by id, copies it into a client model, stores it
        /// locally and returns it.
        /// </summary>
        public static ClientModel.T_BZ_Building BuildingById(IServerService.Account acc, string BuildingId)
        {
            // Asks the server for at most one row, since BuildingID identifies a single building.
            const int retColCount = 1;
            ClientModel.T_BZ_Building building = null;
            IServerService.SearchResult<ServerModel.T_BZ_Building> bgResult = null;
            ClientDAL.T_BZ_Building bgDal = new ClientDAL.T_BZ_Building();
            try
            {
                building = new ClientModel.T_BZ_Building();
                long buildingIdValue;
                // An id that does not parse becomes 0 in the where clause.
                long.TryParse(BuildingId, out buildingIdValue);
                bgResult = Service.BaseService.GetTBZBuildingSqlwhere(acc, retColCount, " BuildingID=" + buildingIdValue);
                // With no match the method returns the empty model created above rather than null.
                if (bgResult.OperResult == IServerService.OperResultEnum.OK && bgResult.Items.Count > 0)
                {
                    building = new ClientModel.T_BZ_Building();
                    var dbBg = bgResult.Items[0];
                    building.Addr = dbBg.Addr;
                    building.BuildingID = dbBg.BuildingID;
                    building.BuildingName = dbBg.BuildingName;
                    // HelpKey is derived from the building name via GetSpellFirst instead of being
                    // copied from the server.
                    building.HelpKey = PubFunction.Functions.GetSpellFirst(building.BuildingName);
                    // The time is stored as text with milliseconds, for example 2020-01-02
                    // 03:04:05.678 in that layout.
                    building.LastModifyTime = dbBg.LastModifyTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    building.RecordStatus = dbBg.RecordStatus;
                    building.RegionCode = dbBg.RegionCode;
                    building.ZoneId = dbBg.ZoneId;
                    building.PicCount = dbBg.PicCount;
                    building.SiteIds = dbBg.SiteIds ?? "";
                    building.FtBuildingId = dbBg.FtBuildingId;
                    building.UsedNum = 0;
                    building.CustId = dbBg.CustId;
                    // If the local insert throws, the filled model is still returned after the
                    // error is logged.
                    bgDal.Add(building);

                }
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
            }

            return building;
        }

        #endregion

    }
}
