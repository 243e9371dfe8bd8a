/*
 * Keeps one shared, lazily created client proxy for each of three remote services in static
 * fields, all built through ClientProxyFactory with the same binding. The service addresses come
 * either from the public setters or from GetServiceAddressFromMaster, which asks a separately
 * created master proxy for them and writes them into the same static fields. Each property getter
 * rebuilds its proxy when the field is null or the channel is Faulted, closing the old one first,
 * and logs rather than throws on error. An address must therefore be set before the first property
 * access, and changing it later leaves an existing healthy proxy in place.
 */
using System;
using System.ServiceModel;
using PubFunction;
using IServerService;

namespace ClientService
{
    public static class Service
    {
        /// <summary>
        /// Address fields start empty and are passed unchanged to the factory, so they need to be
        /// filled before the matching property is first read.
        /// </summary>
        private static string _baseServiceAddr = "";
        private static string _houseServiceAddr = "";
        private static string _siteServiceAddr = "";
        /// <summary>
        /// Cached proxies shared by the whole process; null means not yet created or already
        /// closed, and the property getters recreate them on demand.
        /// </summary>
        private static IBaseService _baseService = null;
        private static IHouseService _houseService = null;
        private static ISiteService _siteService = null;
        /// <summary>
        /// Binding used for every proxy this class builds, the master proxy included.
        /// </summary>
        private static BindingType bindType = BindingType.NetTcp;
        /// <summary>
        ///  获取城市基础服务
        /// </summary>
        public static IBaseService BaseService
        {
            get {
                try
                {
                    // The cast yields null when the proxy is not a communication object, and then
                    // only the null check can trigger recreation. A Faulted channel cannot be
                    // reused, so it is closed and replaced.
                    var obj = _baseService as ICommunicationObject;
                    if (_baseService == null || (obj != null && obj.State == CommunicationState.Faulted))
                    {
                        CloseBaseService();
                        _baseService = CreateBaseService(_baseServiceAddr);
                    }
                }
                catch (Exception ex)
                {
                    // If creation throws after CloseBaseService has cleared the field, the getter
                    // returns null, so callers must cope with a null service.
                    Functions.WriteErrorLog(ex.ToString());
                }
                return _baseService;
            }
        }

        /// <summary>
        ///  获取城市房源服务
        /// </summary>
        public static IHouseService HouseService
        {
            get {
                try
                {
                    // Same rebuild rule as BaseService: recreate when missing or Faulted,
                    // otherwise reuse the cached proxy.
                    var obj = _houseService as ICommunicationObject;
                    if (_houseService == null || (obj != null && obj.State == CommunicationState.Faulted))
                    {
                        CloseHouseService();
                        _houseService = CreateHouseService(_houseServiceAddr);
                    }
                }
                catch (Exception ex)
                {
                    // A failed rebuild is only logged, and the returned field may be null.
                    Functions.WriteErrorLog(ex.ToString());
                }
                return _houseService;
            }
        }

        /// <summary>
        ///  获取城市中介服务
        /// </summary>
        public static ISiteService SiteService
        {
            get {
                try
                {
                    // Same rebuild rule as the other two getters, applied to the site proxy.
                    var obj = _siteService as ICommunicationObject;
                    if (_siteService == null || (obj != null && obj.State == CommunicationState.Faulted))
                    {
                        CloseSiteService();
                        _siteService = CreateSiteService(_siteServiceAddr);
                    }
                }
                catch (Exception ex)
                {
                    // A failed rebuild is only logged, and the returned field may be null.
                    Functions.WriteErrorLog(ex.ToString());
                }
                return _siteService; 
            }
        }
        /// <summary>
        ///  设置服务器地址
        /// </summary>
        /// <param name="url"></param>
        public static void SetBaseServiceUrl(string url)
        {
            // Only the stored address changes; a live proxy keeps its old endpoint until it is
            // closed or faults and is rebuilt by the getter.
            _baseServiceAddr = url;
        }
        public static void SetHouseServiceUrl(string url)
        {
            _houseServiceAddr = url;
        }
        public static void SetSiteServiceUrl(string url)
        {
            _siteServiceAddr = url;
        }

        /// <summary>
        ///  获取服务器地址
        /// </summary>
        public static string BaseServiceAddr
        {
            get { return _baseServiceAddr; }
        }
        public static string HouseServiceAddr
        {
            get { return _houseServiceAddr; }
        }
        public static string SiteServiceAddr
        {
            get { return _siteServiceAddr; }
        }

        /// <summary>
        /// 创建与总控服务器的连接
        /// </summary>
        /// <returns></returns>
        private static IMasterService CreateMasterService()
        {
            // If the host-name lookup returns an empty string, the name itself goes into the URL,
            // so a URL is built either way.
            string IpAddress = Functions.GetIpAddress("www.talnelio.example");
            if (IpAddress == "")
            {
                IpAddress = "www.talnelio.example";
            }
            // The master endpoint always uses port 8001 and the MasterService path.
            string url = string.Format("net.tcp://{0}:8001/MasterService", IpAddress);
            return ClientProxyFactory.CreateForDefault<IServerService.IMasterService>(url, bindType);
        }

        /// <summary>
        /// Marked obsolete. One special citydomain value selects a different fixed endpoint; any
        /// other value gets the default host name, with no IP lookup.
        /// </summary>
        [Obsolete("此方法已禁用")]
        private static IMasterService CreateMasterService(string citydomain)
        {
            string url = "net.tcp://www.talnelio.example:8001/MasterService";
            if (citydomain == "jinan")
            {
                url = "net.tcp://203.0.113.10:8008/MasterService";
            }
            return ClientProxyFactory.CreateForDefault<IServerService.IMasterService>(url, bindType);
        }

        /// <summary>
        /// 创建城市基础服务
        /// </summary>
        /// <returns></returns>
        public static IServerService.IBaseService CreateBaseService(string url)
        {
            // Each call builds a new proxy and caches nothing; the BaseService property does the
            // caching.
            return ClientProxyFactory.CreateForDefault<IServerService.IBaseService>(url, bindType);
        }

        /// <summary>
        /// 创建城市房源服务
        /// </summary>
        /// <returns></returns>
        public static IServerService.IHouseService CreateHouseService(string url)
        {
            return ClientProxyFactory.CreateForDefault<IServerService.IHouseService>(url, bindType);
        }

        /// <summary>
        /// 创建城市中介经纪人服务
        /// </summary>
        /// <returns></returns>
        public static ISiteService CreateSiteService(string url)
        {
            return ClientProxyFactory.CreateForDefault<IServerService.ISiteService>(url, bindType);
        }

        /// <summary>
        /// 从总控服务器获取
        /// </summary>
        /// <param name="account">用户帐户</param>
        /// <returns></returns>
        public static RowResult<string> GetServiceAddressFromMaster(Account account)
        {
            // Default result that is returned when the master proxy is null or a call throws; it
            // is filled with an error code and message in those cases.
            RowResult<string> result = new RowResult<string>();

            try
            {
                var service = CreateMasterService();
                if (service == null)
                {
                    result.OperResult = OperResultEnum.UnknownError;
                    result.Message = "无法与总控服务器通信";
                    return result;
                }

                // The base address is required. If its lookup fails, that result is returned
                // unchanged and no address field is touched.
                var result1 = service.GetBaseService(account);
                if (result1.OperResult != OperResultEnum.Success)
                {
                    result = result1;
                }
                else
                {
                    // The base address is stored before the other two lookups, so it remains
                    // updated even if a later call throws.
                    _baseServiceAddr = result1.Obj;
                    // A failed house lookup is not reported: the old house address is kept and the
                    // method carries on.
                    var result2 = service.GetHouseService(account);
                    if (result2.OperResult == OperResultEnum.Success)
                    {
                        _houseServiceAddr = result2.Obj;
                    }
                    var result3 = service.GetSiteService(account);
                    if (result3.OperResult == OperResultEnum.Success)
                    {
                        _siteServiceAddr = result3.Obj;
                    }
                    // The caller sees only the site lookup's outcome. For example, if base and
                    // house succeed but site fails, the result is a failure although two addresses
                    // changed; if house fails but site succeeds, the result is Success.
                    result = result3;
                }
                // The master proxy is closed after every lookup; a failure to close is only logged
                // and does not alter the returned result.
                try
                {
                    var obj1 = service as ICommunicationObject;
                    if (obj1 != null)
                    {
                        obj1.Close();
                        obj1 = null;
                    }
                }
                catch (Exception ex1)
                {
                    Functions.WriteErrorLog(ex1.ToString());
                }
                return result;
            }
            catch(Exception ex)
            {
                // Any exception from creating or calling the master gives UnknownError, while
                // addresses already assigned before the throw stay assigned.
                Functions.WriteErrorLog(ex.ToString());
                result.OperResult = OperResultEnum.UnknownError;
                result.Message = "请求总控服务器时出错";
                return result;

            }
        }

        /// <summary>
        /// 从总控服务器获取
        /// </summary>
        /// <param name="account">用户帐户</param>
        /// <returns></returns>
        public static RowResult<string> GetServiceAddressFromMaster(Account account,string citydomain)
        {
            RowResult<string> result = new RowResult<string>();

            try
            {
                // Same flow as the parameterless overload; only the master endpoint differs,
                // chosen by citydomain through the obsolete factory.
                var service = CreateMasterService(citydomain);
                if (service == null)
                {
                    result.OperResult = OperResultEnum.UnknownError;
                    result.Message = "无法与总控服务器通信";
                    return result;
                }

                var result1 = service.GetBaseService(account);
                // A failed base lookup is returned as-is, leaving all three addresses unchanged.
                if (result1.OperResult != OperResultEnum.Success)
                {
                    result = result1;
                }
                else
                {
                    _baseServiceAddr = result1.Obj;
                    var result2 = service.GetHouseService(account);
                    if (result2.OperResult == OperResultEnum.Success)
                    {
                        _houseServiceAddr = result2.Obj;
                    }
                    var result3 = service.GetSiteService(account);
                    if (result3.OperResult == OperResultEnum.Success)
                    {
                        _siteServiceAddr = result3.Obj;
                    }
                    // As in the other overload, the returned result reflects only the site lookup.
                    result = result3;
                }
                try
                {
                    var obj1 = service as ICommunicationObject;
                    if (obj1 != null)
                    {
                        obj1.Close();
                        obj1 = null;
                    }
                }
                catch (Exception ex1)
                {
                    Functions.WriteErrorLog(ex1.ToString());
                }
                return result;
            }
            catch(Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                result.OperResult = OperResultEnum.UnknownError;
                result.Message = "请求总控服务器时出错";
                return result;

            }
        }

        /// <summary>
        ///  关闭客户基础服务
        /// </summary>
        public static void CloseBaseService()
        {
            try
            {
                // Close on a Faulted channel throws, so the catch also clears the field; either
                // way the next BaseService read creates a fresh proxy.
                if (_baseService != null)
                {
                    var obj = _baseService as ICommunicationObject;
                    if (obj != null)
                    {
                        obj.Close();
                    }
                    _baseService = null;
                }
            }
            catch (Exception)
            {
                _baseService = null;
            }
        }

        /// <summary>
        ///  关闭客户中介服务
        /// </summary>
        public static void CloseSiteService()
        {
            try
            {
                // Same close-then-clear pattern as CloseBaseService; the field ends up null even
                // when Close throws.
                if (_siteService != null)
                {
                    var obj = _siteService as ICommunicationObject;
                    if (obj != null)
                    {
                        obj.Close();
                    }
                    _siteService = null;
                }
            }
            catch (Exception)
            {
                _siteService = null;
            }
        }

        /// <summary>
        ///  关闭客户房源服务
        /// </summary>
        public static void CloseHouseService()
        {
            try
            {
                // Same close-then-clear pattern; the HouseService getter relies on the cleared
                // field to know it must rebuild.
                if (_houseService != null)
                {
                    var obj = _houseService as ICommunicationObject;
                    if (obj != null)
                    {
                        obj.Close();
                    }
                    _houseService = null;
                }
            }
            catch (Exception)
            {
                _houseService = null;
            }
        }
    }
}
