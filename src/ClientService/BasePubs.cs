/*
 * Holds the shared static state of BasePubs: the paging constants, the current account and
 * customer, cached dictionaries and site lists, version lists, resource URLs and local paths, and
 * async task states. The static constructor runs after the field initializers. It creates the
 * Account, loads Release.xml (or an empty Ver) into _nativeRelaseVer, creates the backup folder,
 * registers every task as NoProcess and fills the city-code map. Many getters load their value
 * lazily through local SQL via T_ObejctBaseFun or server calls, and some re-query on every access.
 * Site lookups rely on Customer being loaded.
 */
using System;
using System.Text;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Net.Sockets;

using System.Reflection.Emit;

using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using ServerModel;
using ClientModel;
using System.Runtime.InteropServices;
using ClientDAL;
using PubFunction;
using IServerService;
namespace ClientService
{
    public static partial class BasePubs
    {
        #region 下载

        /// <summary>
        /// Page size for the paged downloads. Page counts are computed as ceil(TotalRecordCount /
        /// _downDataNum), so 450 rows give 3 pages.
        /// </summary>
        private static int _downDataNum = 200;


		private static int _downImgDataNum = 20;

        #endregion

		/// <summary>
		/// SendARP from the IP Helper API resolves the MAC address of an IPv4 destination. It
		/// writes the address into mac and its byte count into length.
		/// </summary>
		[DllImport("Iphlpapi.dll", EntryPoint = "SendARP")]
		static extern int SendARP(Int32 dest, Int32 host, ref Int32 mac, ref Int32 length);

		/// <summary>
		/// inet_addr converts a dotted IPv4 string into its 32-bit network-order value, the form
		/// SendARP expects.
		/// </summary>
		[DllImport("Ws2_32.dll", EntryPoint = "inet_addr")]
		static extern int inet_addr(string ip);

		  


        // 调用后台wininet.dll打开控制
        [System.Runtime.InteropServices.DllImport("wininet.dll",
         SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool InternetGetCookie(
        string lpszUrlName, string lpszCookieName,
        StringBuilder lpszCookieData, ref int lpdwSize);




        /// <summary>
        /// InternetSetCookie writes a cookie into the WinINet cookie store for the given URL.
        /// InternetGetCookie, declared above, reads cookies for a URL into a StringBuilder, with
        /// lpdwSize passing the buffer size in and the required size out.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet.dll",
        SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool InternetSetCookie(
        string lpszUrlName, string lbszCookieName, string lpszCookieData);




        /// <summary>
        /// Empty until ClientIpAddr first resolves it, and empty again whenever resolving yields an
        /// empty string.
        /// </summary>
        private static string _clientIpAddr = "";

        public static string cook = "";

        public static string Version = "1.04";

        public static string HelpUrl = "";
        //

        public static bool IsDownLease = false;
        public static bool IsDownTrade = false;

        public static bool IsSyb = false;
        public static string sitename = "";

        public static int Pageindex = 0;

        public static bool MsgStatus = false;
        #region 对象
        #region 版本对象
        private static Ver _ver = null;
        /// <summary>
        /// 发布系统版本
        /// </summary>
        public static Ver Ver
        {
            // Cached after the first non-null result. A failed fetch returns null and is retried
            // on the next access.
            get
            {
                if (_ver == null)
                {
                    _ver = GetVer();
                }
                return _ver;
            }
        }

        private static Ver _relaseVer = null;

        /// <summary>
        /// The local release list, loaded by the static constructor from Release.xml and used by
        /// _releaseVerCompare as the baseline for versions.
        /// </summary>
        private static Ver _nativeRelaseVer = null;

        /// <summary>
        /// 发布器依赖文件的版本
        /// </summary>
        public static Ver RelaseVer
        {
            // Lazily downloads the server release list. DownSpecifiedBuildingXML reads the
            // underlying field, so this getter has to run first.
            get
            {
                if (_relaseVer == null)
                {
                    _relaseVer = GetReleaseVer();
                }
                return _relaseVer;
            }
        }

        #endregion

        #region 客户对象
        private static T_BZ_Customer _customer = null;
        /// <summary>
        /// 客户
        /// </summary>
        public static T_BZ_Customer Customer
        {
            get
            {
                return _customer;
            }
        }

        /// <summary>
        /// 客户编号
        /// </summary>
        public static long CustId
        {
            // Returns 0 when no customer is loaded, so SQL built from it then filters on CustId=0.
            get
            {
                if (_customer != null)
                {
                    return _customer.CustId;
                }
                return 0L;
            }
        }

        /// <summary>
        /// 服务器时间
        /// </summary>
        public static DateTime ServerTime { get; set; }

        #endregion

        #region 站点对象

        private static List<MySite> mySites = null;
        /// <summary>
        /// 站点
        /// </summary>
        public static List<MySite> MySites
        {
            get
            {
                // A fresh query runs on every access. The field only keeps the last result.
                mySites = GetMySites();
                return mySites;
            }
        }

        private static List<MySite> allSites = null;
        /// <summary>
        /// 站点
        /// </summary>
        public static List<MySite> AllSites
        {
            get
            {
                // Runs GetSites on every access, which also refreshes _myBuysite through
                // GetMySites.
                allSites = GetSites();
                return allSites;
            }
        }



        private static int openedSiteNumber = 0;
        /// <summary>
        /// 站点
        /// </summary>
        public static int OpenedSiteNumber
        {
            get
            {
                // Counted again from the database on each access.
                openedSiteNumber = GetOpenedSiteNumber();
                return openedSiteNumber;
            }
        }

        #endregion

        #region 楼盘字典表

        /// <summary>
        /// Maps a long key to a list of strings. No code here reads or writes it.
        /// </summary>
        public static Dictionary<long, List<string>> managerSiteId = new Dictionary<long, List<string>>();

        #endregion

        #region 字典对象

        #region 字典对象
        private static List<DicGeneral> MyDirect = null;
        /// <summary>
        /// 字典对象 朝向
        /// </summary>
        public static List<DicGeneral> Direct
        {
            get
            {
                // An empty list is treated like an unloaded one, so an empty dictionary class is
                // queried again on every access. The same holds for each dictionary getter below.
                if (MyDirect == null || MyDirect.Count == 0)
                {
                    MyDirect = GetGeneral("Direct");
                }
                return MyDirect;
            }
        }


        private static List<DicGeneral> MyDeck = null;
        /// <summary>
        /// 字典对象 房屋结构
        /// </summary>
        public static List<DicGeneral> Deck
        {
            get
            {
                if (MyDeck == null || MyDeck.Count == 0)
                {
                    MyDeck = GetGeneral("Deck");
                }
                return MyDeck;
            }
        }


        private static List<DicGeneral> MyLeaseWay = null;
        /// <summary>
        /// 字典对象 租赁方式
        /// </summary>
        public static List<DicGeneral> LeaseWay
        {
            get
            {
                if (MyLeaseWay == null || MyLeaseWay.Count == 0)
                {
                    MyLeaseWay = GetGeneral("LeaseWay");
                }
                return MyLeaseWay;
            }
        }

        private static List<DicGeneral> MyHouseFixing = null;
        /// <summary>
        /// 字典对象 装修程度
        /// </summary>
        public static List<DicGeneral> HouseFixing
        {
            get
            {
                if (MyHouseFixing == null || MyHouseFixing.Count == 0)
                {
                    MyHouseFixing = GetGeneral("HouseFixing");
                }
                return MyHouseFixing;
            }
        }

        private static List<DicGeneral> MyHouseKinds = null;
        /// <summary>
        /// 字典对象 房源类别
        /// </summary>
        public static List<DicGeneral> HouseKinds
        {
            get
            {
                if (MyHouseKinds == null || MyHouseKinds.Count == 0)
                {
                    MyHouseKinds = GetGeneral("HouseKinds");
                }
                return MyHouseKinds;
            }
        }

        private static List<DicGeneral> MyNT = null;
        /// <summary>
        /// 字典对象 房款币种
        /// </summary>
        public static List<DicGeneral> NT
        {
            get
            {
                if (MyNT == null || MyNT.Count == 0)
                {
                    MyNT = GetGeneral("NT");
                }
                return MyNT;
            }
        }

        private static List<DicGeneral> MyRentPoint = null;
        /// <summary>
        ///  租金单位
        /// </summary>
        public static List<DicGeneral> RentPoint
        {
            get
            {
                if (MyRentPoint == null || MyRentPoint.Count == 0)
                {
                    MyRentPoint = GetGeneral("RentPoint");
                }
                return MyRentPoint;
            }
        }

        private static List<DicGeneral> MySellPoint = null;
        /// <summary>
        /// 售价单位
        /// </summary>
        public static List<DicGeneral> SellPoint
        {
            get
            {
                if (MySellPoint == null || MySellPoint.Count == 0)
                {
                    MySellPoint = GetGeneral("SellPoint");
                }
                return MySellPoint;
            }
        }

        #endregion



        #endregion

        /// <summary>
        /// 发布限制提示
        /// </summary>
        public static readonly string PubLimit = "发布次数达到了上限!";

        #region 是否功能配额式收费

        private static bool BoolFeaturesStatus = false;

        #endregion

        private static int boolCustomerOper = 1;

        #region 账户资料

        private static ServerModel.AccountInfo accountInfo = null;



        #endregion

        #region 系统时间
        /// <summary>
        /// Placeholder value that DoServerCurrentTime treats as unknown. Any time before 2000
        /// triggers a server fetch.
        /// </summary>
        private static DateTime serverCurrentTime = DateTime.Parse("1970-01-01");
        #endregion
        #endregion

        private static List<String> arrAdIsShow = new List<string> { "hangzhou" ,"beijing","shanghai","jinan","chengdu","guangzhou","shenzhen",
        "wuhan","nanjing","chongqing","zhengzhou"};


        private static Dictionary<string, string> fangtanCityAdapter = null;

        public static int tradeHouseTotal = 0;
        public static int leaseHouseTotal = 0;
        public static int tradePublishTotal = 0;
        public static int leasePublishTotal = 0;

        /// <summary>
        /// Fills the city-to-short-code map. Dictionary.Add throws on a duplicate key, so this must
        /// run only once, which is why it is called only from the static constructor.
        /// </summary>
        private static void _buildFangTanCity()
        {
            if (fangtanCityAdapter == null)
            {
                fangtanCityAdapter = new Dictionary<string, string> { };
            }
            fangtanCityAdapter.Add("hangzhou", "hz");
            fangtanCityAdapter.Add("beijing", "bj");
            fangtanCityAdapter.Add("shanghai", "sh");
            fangtanCityAdapter.Add("wuhan", "wh");
            fangtanCityAdapter.Add("jinan", "jn");
            fangtanCityAdapter.Add("shenzhen", "sz");
            fangtanCityAdapter.Add("guangzhou", "gz");
            fangtanCityAdapter.Add("nanjing", "nj");
            fangtanCityAdapter.Add("chengdu", "cd");
            fangtanCityAdapter.Add("chongqing", "cq");
            fangtanCityAdapter.Add("zhengzhou", "zz");
            fangtanCityAdapter.Add("changsha", "cs");
            fangtanCityAdapter.Add("qingdao", "qd");
            fangtanCityAdapter.Add("fuzhou", "fz");

        }


        public static string GetFangtanCityDomain()
        {
            // Returns "www" when the city domain is empty, when the map is not built, or when the
            // city has no entry. Example: "beijing" maps to "bj".
            if (string.IsNullOrEmpty(CityDomain))
            {
                return "www";
            }
            else
            {
                if (fangtanCityAdapter == null)
                {
                    return "www";
                }
                else
                {
                    if (fangtanCityAdapter.ContainsKey(CityDomain))
                    {
                        return fangtanCityAdapter[CityDomain];
                    }
                    else
                    {
                        return "www";
                    }

                }
            }
        }


        /// <summary>
        /// 广告的方法
        /// </summary>
        /// <param name="strCityDomin"></param>
        /// <returns></returns>

        public static bool isAdShow(string strCityDomin)
        {

            // Returns true for every city domain, including null.
            return true;
        }



        /// <summary>
        /// 获取服务器的时间
        /// </summary>

        public static void DoServerCurrentTime()
        {
            // The server time is fetched only while serverCurrentTime is still earlier than
            // 2000-01-01. After one successful call the check is skipped.
            DateTime tempDt = DateTime.Parse("2000-01-01");
            if (tempDt > serverCurrentTime)
            {
                BasePubs.GetCurrentServerTime(BasePubs._account);
            }
        }
        public static List<string> FtFilterList = new List<string> { "hangzhou", "chengdu", "jinan","shenzhen" };
        public static bool IsFitlerImg
        {
            get
            {
                // Uses a case-sensitive List.Contains on the current CityDomain, which may trigger
                // the CityDomain lookup.
                return BasePubs.FtFilterList.Contains(BasePubs.CityDomain);
            }
            
        }

        /// <summary>
        /// A static slot for a SynchronizationContext that callers set and read. Nothing here
        /// assigns it.
        /// </summary>
        public static SynchronizationContext MainSynchron { get; set; }


        #region 账户信息读取
        public static void GetAccountInfos()
        {
            // The account information is loaded only once. ReGetAccountInfos clears it to force a
            // reload.
            if (accountInfo == null)
            {
                accountInfo = GetAccountInfo();
            }
        }
        public static void ReGetAccountInfos()
        {
            accountInfo = null;
            GetAccountInfos();
        }
        private static ServerModel.AccountInfo AccountInfos()
        {
            // Reads accountInfo under _lockObj. The methods that assign the field do not take this
            // lock.
            lock (_lockObj)
            {
                return accountInfo;
            }
        }
        #endregion

        private static List<CustomerTask> taskModelList = null;





        public static string SysBackUpDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackUp");

        //版本信息文件名
        //当绕地址需要更新的时候修改的地方
        private static string nativeVerName = "PublisherAssitant.xml";

        //版本信息文件路径 主文件
        public static string MainVerName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nativeVerName);

        /// <summary>
        /// Declared before ConfigVerName so that its value is already set when ConfigVerName is
        /// initialised, since static fields are initialised in textual order. nativeVerName and
        /// MainVerName follow the same rule.
        /// </summary>
        private static string nativeReleaseName = "Release.xml";
        //版本信息文件路径 依赖文件
        public static string ConfigVerName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nativeReleaseName);

        public static string ResUrl = "http://www.publisher-host.example/SysFile/";
        public static string ReleaseUrl
        {
            get
            {
                // Built again on each read as ResUrl + CityDomain + "/Release.xml", so it follows
                // the current city and any later change to ResUrl.
                return getRealseUrl();
            }
        
        }

        public static string getRealseUrl()
        {

            string CityDomain = BasePubs.CityDomain;

                return ResUrl + CityDomain + "/Release.xml";

        }


        /// <summary>
        /// Computed once during type initialisation from ResUrl, so assigning ResUrl later does not
        /// change VerUrl.
        /// </summary>
        public static string VerUrl = ResUrl + "PublisherAssitant.xml";

        //中转站点的缓存文件地址

        public static string TempImgDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"HouseImages\TempImg");

        public static string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"ConfigCard");

        public static string BuildingXMLPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"BuildingXML");


        /// <summary>
        /// 站点对应的楼盘字典映射表 
        /// 站点ID->(楼盘数据ID->楼盘数据内容)
        /// </summary>
        public static Dictionary<long, Dictionary<long, BuildingTran>> SiteBuildingMappings = new Dictionary<long, Dictionary<long, BuildingTran>>();
        /// <summary>
        /// Lock object used by AccountInfos.
        /// </summary>
        private static object _lockObj = new object();
        #region 发布器异步任务支持
        /// <summary>
        /// 异步任务容器
        /// </summary>
        private static Dictionary<AsyncTaskEnum, AsyncTaskStateEnum> AsyncTaskContainer = null;
        #endregion


        #region 一些重要变量

        /// <summary>
        /// _lockAsyncObj guards every read and write of AsyncTaskContainer through
        /// SetAsyncTaskState and GetAsyncTaskState.
        /// </summary>
        private static readonly object _lockWebObj = new object();//锁
        private static object _lockAsyncObj = new object();
        #endregion

        #region 触发网站下载列表
        /// <summary>
        /// topLeaseIds and topTradeIds hold comma-separated ids, empty by default.
        /// </summary>
        private static string topLeaseIds = string.Empty;

        private static string topTradeIds = string.Empty;
        #endregion

        #region 账户实体 加密
        private static Account _account = null;
        /// <summary>
        /// 账户实体
        /// </summary>
        public static Account Account
        {
            // The single Account instance created by the static constructor. GetEncryptionAccount
            // changes this same object.
            get
            {
                return _account;
            }
        }
        /// <summary>
        /// 账户加密
        /// </summary>
        /// <param name="userName">返回的账户名</param>
        /// <param name="userPass">返回的账户密码</param>
        /// <returns></returns>
        public static Account GetEncryptionAccount(string userName, string userPass)
        {
            // Overwrites the shared Account's key, user number and password with the given values
            // unchanged and returns that same instance, so every holder of Account sees the new
            // values.
            _account.Key = "";
            _account.UserNo = userName;
            _account.UserPass = userPass;
            return _account;
        }
        #endregion
        /// <summary>
        /// 发布器客户端的IP地址
        /// </summary>
        public static string ClientIpAddr
        {
            get
            {
                // Resolved on first use and then cached. An empty result is looked up again next
                // time.
                if (_clientIpAddr == "")
                {
                    _clientIpAddr = Functions.GetIpAddress();
                }
                return _clientIpAddr;
            }
        }



        /// <summary>
        /// 城市域
        /// </summary>
        private static string _cityDomain = "";

        /// <summary>
        /// 城市域
        /// </summary>
        public static string CityDomain
        {
            get
            {
                // Looked up lazily through GetCityDomain. An empty result is not cached, so the
                // lookup repeats on each read until it returns a value.
                if (string.IsNullOrEmpty(_cityDomain))
                {

                    _cityDomain = GetCityDomain();
                }
                return _cityDomain;
            }
        }

        /// <summary>
        /// 最新的同步数据配置文件更新方案是否已经处理开标记
        /// </summary>
        private static bool isNewSynchXML = false;

        /// <summary>
        /// Purchased sites keyed by SiteId. GetMySites adds or replaces entries but never removes
        /// them.
        /// </summary>
        private static Dictionary<long, MySite> _myBuysite =
            new Dictionary<long, MySite>();

        private static EventHandler<DownEventArgs> _downChange = null;

        public static EventHandler<DownEventArgs> DownChange
        {
            get
            {
                return _downChange;
            }
            set
            {
                // Assigning null does nothing, so handlers cannot be removed through this setter.
                // A handler already in the invocation list, with the same target and method, is
                // not added twice. Example: assigning the same handler twice leaves one
                // subscription.
                if (value != null)
                {
                    bool bFlag = false;
                    if (_downChange != null)
                    {
                        foreach (Delegate a in _downChange.GetInvocationList())
                        {
                            Delegate b = value;
                            if (a == b)
                            {
                                bFlag = true;
                                break;
                            }
                        }
                    }
                    if (!bFlag)
                        _downChange += value;
                }
            }
        }

        /// <summary>
        /// Runs after all static field initializers, so ConfigVerName and SysBackUpDir already hold
        /// their paths here.
        /// </summary>
        static BasePubs()
        {
            _account = new Account();
            string strVerXml = "";
            if (File.Exists(ConfigVerName))
            {
                strVerXml = File.ReadAllText(ConfigVerName);
            }
            else
            {
                // Without a local Release.xml, an empty Ver document is parsed instead.
                // _nativeRelaseVer then holds an empty item list rather than null.
                strVerXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Ver></Ver>";
            }
            _nativeRelaseVer = _buildingVer(strVerXml);
            if (!Directory.Exists(SysBackUpDir))
            {
                Directory.CreateDirectory(SysBackUpDir);
            }
            initAsyncTaskContainer();
            _buildFangTanCity();
        }


        #region 地区指定站点的配置文件导入

        private static void initAsyncTaskContainer()
        {
            // Every task starts as NoProcess. Tasks not registered here are ignored by
            // SetAsyncTaskState and are reported as NoProcess.
            AsyncTaskContainer = new Dictionary<AsyncTaskEnum, AsyncTaskStateEnum>();
            AsyncTaskContainer.Add(AsyncTaskEnum.DownTopHouseTradePublish, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownTopHouseLeasePublish, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownTopHouseTradeImgInfo, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownTopHouseLeaseImgInfo, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownTopHouseTradeImgPublish, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownTopHouseLeaseImgPublish, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.CheckLeaseHouse, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.CheckLeaseHousePublish, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.CheckTradeHouse, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.CheckTradeHousePublish, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownBuilding, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownConfigCard, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownGeneral, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownHouseLease, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownHouseLeaseImgInfo, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownHouseLeaseImgPublish, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownHouseLeasePublish, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownHouseTemplate, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownHouseTrade, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownHouseTradeImgInfo, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownHouseTradeImgPublish, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownHouseTradePublish, AsyncTaskStateEnum.NoProcess);
            AsyncTaskContainer.Add(AsyncTaskEnum.DownRegion, AsyncTaskStateEnum.NoProcess);
        }

        public static void SetAsyncTaskState(AsyncTaskEnum _asyncTask, AsyncTaskStateEnum _asyncTaskState)
        {
            lock (_lockAsyncObj)
            {
                if (AsyncTaskContainer != null)
                {
                    if (AsyncTaskContainer.ContainsKey(_asyncTask))
                    {
                        AsyncTaskContainer[_asyncTask] = _asyncTaskState;
                    }
                }
            }
        }

        public static AsyncTaskStateEnum GetAsyncTaskState(AsyncTaskEnum _asyncTask)
        {
            lock (_lockAsyncObj)
            {
                if (AsyncTaskContainer != null)
                {
                    if (AsyncTaskContainer.ContainsKey(_asyncTask))
                    {
                        return AsyncTaskContainer[_asyncTask];
                    }
                }
                return AsyncTaskStateEnum.NoProcess;
            }
        }

        public static bool _doAsyncTaskState(AsyncTaskEnum[] async)
        {
            // Returns true only when every listed task is Processed. A null array gives false and
            // an empty array gives true. Example: one task still at NoProcess makes the result
            // false.
            bool boolFlag = false;
            try
            {
                if (async == null)
                {
                    return boolFlag;
                }
                else
                {
                    foreach (AsyncTaskEnum asyncTask in async)
                    {
                        AsyncTaskStateEnum _asyncTastState = GetAsyncTaskState(asyncTask);
                        if (_asyncTastState != AsyncTaskStateEnum.Processed)
                        {
                            boolFlag = false;
                            return boolFlag;
                        }
                    }
                    boolFlag = true;
                    return boolFlag;
                }
            }
            catch (Exception ex)
            {
                return boolFlag;
            }
        }
        #endregion

		public static bool IsUpdate()
		{
			bool bFlag = false;
			// False until account information is loaded, then the value of DisplayBool.
			if (accountInfo != null)
			{
				bFlag = accountInfo.DisplayBool;
			}
			return bFlag;
		}


        public static string getSynchConfigUrl()
        {


            // A non-empty city domain appears twice in the path. Example: "hangzhou" gives
            // ".../update/hangzhou/hangzhouSynchConfig.xml", while an empty domain uses the shared
            // SynchConfig.xml.
            string CityDomain = BasePubs.CityDomain;
            if (string.IsNullOrEmpty(CityDomain))
            {
                return "http://www.publisher-host.example/clientupdate/update/SynchConfig.xml";
            }
            else
            {
                return "http://www.publisher-host.example/clientupdate/update/" + CityDomain + "/" + CityDomain + "SynchConfig.xml";
            }
        }

        public static string SynchConfigUrl
        {

            get
            {

                return getSynchConfigUrl();

            }

        }

        public static string SynchHouseXMLPath
        {

            get
            {
                return getSynchHouseXMLPath();
            }
        }

        public static string getSynchHouseXMLPath()
        {


            // The local file name is the city domain followed by "SynchConfig.xml" in the
            // application directory, or plain SynchConfig.xml when the domain is empty.
            string CityDomain = BasePubs.CityDomain;


            if (string.IsNullOrEmpty(CityDomain))
            {
                return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SynchConfig.xml");
            }
            else
            {
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CityDomain + "SynchConfig.xml");

                return path;

            }


        }

        /// <summary>
        /// 将文本值中的单引号转义后用于SQL语句
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal. Example:
            // O'Neil becomes O''Neil. Null becomes an empty string.
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 读取字典表
        /// </summary>
        private static List<DicGeneral> GetGeneral(string DicClass)
        {
            // Loads one dictionary class in ordercol order. A DicId that is DBNull makes
            // Convert.ToInt64 throw, and the exception reaches the caller.
            List<DicGeneral> lstDic = new List<DicGeneral>();
            string strSql = "select DicId,DicTitle from T_Dic_General where DicClass='" + EscapeSqlValue(DicClass) + "' order by ordercol ";
            T_ObejctBaseFun objFun = new T_ObejctBaseFun();
            DataSet ds = objFun.GetDataSet(strSql);
            DataTable dt = ds.Tables[0];
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    DicGeneral dic = new DicGeneral();
                    dic.DicTitle = dr["DicTitle"] + "";
                    dic.DicId = Convert.ToInt64(dr["DicId"]);
                    lstDic.Add(dic);
                }
            }
            return lstDic;
        }

        /// <summary>
        /// 已购买的站点
        /// </summary>
        public static Dictionary<long, MySite> Mybuysite
        {
            get
            {
                // _myBuysite is filled only as a side effect of GetMySites, so an empty map
                // triggers that query first.
                if (_myBuysite.Count == 0)
                {
                    GetMySites();
                }
                return _myBuysite;
            }
        }

        private static List<MySite> GetMySites()
        {
            List<MySite> lstSite = new List<MySite>();
            // DISTINCT still allows several rows per SiteId when the account columns differ. The
            // list keeps the first row per site, while _myBuysite ends up with the last one.
            string strSql = "select distinct b.SiteId as SiteId ,b.SiteName as SiteName,a.SiteAccount,a.SitePassword ,b.ConfigCard,b.BuildingXML,b.Status from T_BZ_CustomerSite as a,T_BZ_Sites as b where a.SiteId=b.SiteId and a.CustId=" + Customer.CustId + " and b.City='" + EscapeSqlValue(Customer.City) + "' order by b.siteid desc ";
            T_ObejctBaseFun objFun = new T_ObejctBaseFun();
            DataSet ds = objFun.GetDataSet(strSql);
            DataTable dt = ds.Tables[0];
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    MySite mySite = new MySite();
                    mySite.SiteName = dr["SiteName"] + "";
                    mySite.SiteId = Convert.ToInt64(dr["SiteId"]);
                    mySite.SiteAccount = dr["SiteAccount"] + "";
                    // The stored site password is decrypted through Functions.Decrypt before it is
                    // kept on the MySite.
                    mySite.SitePassword = Functions.Decrypt(dr["SitePassword"].ToString(), "SITE_PASSWORD_KEY_PLACEHOLDER");
                    mySite.ConfigCard = dr["ConfigCard"] + "";
                    if (!lstSite.Exists(c => c.SiteId == mySite.SiteId))
                    {
                        lstSite.Add(mySite);
                    }
                    if (!_myBuysite.ContainsKey(mySite.SiteId))
                    {
                        _myBuysite.Add(mySite.SiteId, mySite);
                    }
                    else
                    {
                        _myBuysite[mySite.SiteId] = mySite;
                    }
                    // Status is set after the object has been added to both the list and the map.
                    // Both refer to the same instance, so both see the value.
                    mySite.Status = Convert.ToInt32(dr["Status"]);
                }
            }
            return lstSite;
        }

        private static List<MySite> GetSites()
        {
            // The purchased sites come first, followed by the other sites in the customer's city
            // with blank account and password. Purchase is judged through _myBuysite, which the
            // GetMySites call has just refreshed.
            List<MySite> lstMySite = GetMySites();
            List<MySite> lstSite = new List<MySite>();
            foreach (MySite site in lstMySite)
            {
                lstSite.Add(site);
            }
            List<ClientModel.T_BZ_Sites> lstAllSite = GetAllSites();
            foreach (ClientModel.T_BZ_Sites bzSite in lstAllSite)
            {
                if (!_myBuysite.ContainsKey(bzSite.SiteId))
                {
                    MySite mySite = new MySite();
                    mySite.SiteId = bzSite.SiteId;
                    mySite.SiteName = bzSite.SiteName;
                    mySite.SitePassword = "";
                    mySite.SiteAccount = "";
                    mySite.Status = bzSite.Status;
                    lstSite.Add(mySite);
                }
            }
            return lstSite;
        }

        public static List<ClientModel.T_BZ_Sites> GetBuySites()
        {
            List<ClientModel.T_BZ_Sites> lstSite = new List<ClientModel.T_BZ_Sites>();
            // Unlike GetMySites, this query is not limited to the customer's city.
            string strSql = "select a0.* from T_BZ_Sites as a0 ,T_BZ_CustomerSite as b0 where a0.SiteId=b0.SiteId and b0.Custid=" + Customer.CustId;
            T_ObejctBaseFun objFun = new T_ObejctBaseFun();
            DataSet ds = objFun.GetDataSet(strSql);
            DataTable dt = ds.Tables[0];
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    ClientModel.T_BZ_Sites site = new ClientModel.T_BZ_Sites();
                    site.BuildingXML = dr["BuildingXML"] + "";
                    // An empty numeric or date column turns into "" here, and Convert then throws
                    // FormatException to the caller.
                    site.BuyMonths = Convert.ToInt64(dr["BuyMonths"] + "");
                    site.BuyPersons = Convert.ToInt64(dr["BuyPersons"] + "");
                    site.City = dr["City"] + "";
                    site.ConfigCard = dr["ConfigCard"] + "";
                    site.CreateTime = Convert.ToDateTime(dr["CreateTime"] + "");
                    site.HomePage = dr["HomePage"] + "";
                    site.Id = Convert.ToInt64(dr["Id"] + "");
                    site.IP = dr["IP"] + "";
                    site.LastModify = dr["LastModify"] + "";
                    site.LoginPage = dr["LoginPage"] + "";
                    site.Need = Convert.ToInt32(dr["Need"] + "");
                    site.RegPage = dr["RegPage"] + "";
                    site.Remark = dr["Remark"] + "";
                    site.SiteId = Convert.ToInt64(dr["SiteId"] + "");
                    site.SiteName = dr["SiteName"] + "";
                    site.Status = Convert.ToInt32(dr["Status"] + "");
                    site.UnitPrice = Convert.ToInt32(dr["UnitPrice"] + "");
                    lstSite.Add(site);
                }
            }
            return lstSite;
        }

        public static List<ClientModel.T_BZ_Sites> GetAllSites()
        {
            List<ClientModel.T_BZ_Sites> lstSite = new List<ClientModel.T_BZ_Sites>();
            // Lists every site in the customer's city, with only the four selected columns filled.
            string strSql = "select SiteId,SiteName,City,Status from T_BZ_Sites where City='" + EscapeSqlValue(Customer.City) + "'";
            T_ObejctBaseFun objFun = new T_ObejctBaseFun();
            DataSet ds = objFun.GetDataSet(strSql);
            DataTable dt = ds.Tables[0];
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    ClientModel.T_BZ_Sites site = new ClientModel.T_BZ_Sites();
                    site.City = dr["City"] + "";
                    site.SiteId = Convert.ToInt64(dr["SiteId"] + "");
                    site.SiteName = dr["SiteName"] + "";
                    site.Status = Convert.ToInt32(dr["Status"] + "");
                    lstSite.Add(site);
                }
            }
            return lstSite;
        }

        public static int GetOpenedSiteNumber()
        {
            int iCount = 0;
            // Counts the customer's site rows whose Status is 0, with one count per row.
            string strSql = "select SiteId from T_BZ_CustomerSite where Status=0 and CustId=" + Customer.CustId;
            T_ObejctBaseFun objFun = new T_ObejctBaseFun();
            DataSet ds = objFun.GetDataSet(strSql);
            DataTable dt = ds.Tables[0];
            if (dt != null)
            {
                iCount = dt.Rows.Count;
            }
            return iCount;
        }
    }
}
