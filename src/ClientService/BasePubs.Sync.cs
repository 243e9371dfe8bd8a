/*
 * Keeps the local OleDb database in step with the server and fetches versioned resource files. The
 * image-publish downloads read the newest local PubTime and then page through matching server
 * rows, _downDataNum rows per page. Each row is written locally by deleting any row with the same
 * publish id and then adding it again. The Check methods send local ids to HouseService in
 * comma-joined batches of 400 and delete the ids the server sends back from the related local
 * tables. Version lists are parsed from XML into Ver objects and compared with _nativeRelaseVer,
 * and files listed in _relaseVer are downloaded into BuildingXMLPath.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

using System.Xml;
using System.IO;


using ClientModel;
using System.Net;
using ClientDAL;

using PubFunction;
using System.Windows.Forms;
using ClientService.Service;
using IServerService;
using ServerModel;
namespace ClientService
{
    public static partial class BasePubs
    {

        #region 同步楼盘图片

        /// <summary>
        /// 同步最近租房图片成功信息
        /// </summary>
        /// <param name="acc"></param>
        /// <returns></returns>
        public static bool DownHouseLeaseImgPublish(Account acc)
        {
            // Returns true once at least one page was fetched and stored. Any exception is logged
            // and leaves the result as it was at that moment. The starting value of maxPublishTime
            // is used as the PubTime bound whenever the local table has no row for this customer.
            bool result = false;
            string maxPublishTime = "1900-01-01 00:00:00";
            try
            {
                // When topLeaIds is not empty, those lease ids are left out of both the local
                // max-time query and the server query (not in / 不包含于). The two Top... methods
                // below do the opposite and keep only those ids.
                string topLeaIds = getTopLeaseIds();
                string maxPublishTimeSql = string.Empty;

                if (!string.IsNullOrEmpty(topLeaIds))
                {
                    maxPublishTimeSql = "select Max(PubTime) from T_BZ_HouseLeaseImgPublish where CustId=" + CustId + " and LeaId not in (" + topLeaIds + ")";
                }
                else
                {
                    maxPublishTimeSql = "select Max(PubTime) from T_BZ_HouseLeaseImgPublish where CustId=" + CustId;
                }

                // Max over no rows still returns one row holding DBNull. Its ToString() is empty,
                // so the check below keeps the default time in that case.
                DataTable lastDt = DbHelperOleDb.GetDataTable(maxPublishTimeSql ?? "");

                if (lastDt != null && lastDt.Rows.Count > 0)
                {
                    //查询最后一条的发布时间
                    string lastPubishTime = lastDt.Rows[0][0].ToString();
                    if (!string.IsNullOrEmpty(lastPubishTime))
                    {
                        maxPublishTime = lastPubishTime;
                    }
                }

                // itemStart is the 1-based page number sent to the server. times counts the passes
                // that remain, and it is reset once the first page reports the total.
                int itemStart = 1;
                long times = 1;

                List<SearchCondition> sll = new List<SearchCondition>();
                SearchCondition sc = new SearchCondition();
                sc.Operator = ConditionOperatorType.小于;
                sc.PropertyField = "PubTime";
                sc.PropertyValue = maxPublishTime;
                sll.Add(sc);

                //是否是默认库
                if (!string.IsNullOrEmpty(topLeaIds))
                {
                    SearchCondition sc2 = new SearchCondition();
                    sc2.Operator = ConditionOperatorType.不包含于;
                    sc2.PropertyField = "LeaId";
                    sc2.PropertyValue = topLeaIds;
                    sll.Add(sc2);
                }

                SearchResult<ServerModel.T_BZ_HouseLeaseImgPublish> dLeaseImgs = null;
                // The post-decrement means the first test sees 1 and leaves times at 0, so exactly
                // one pass runs unless page 1 resets times.
                while (times-- > 0)
                {
                    dLeaseImgs = ClientService.Service.HouseService.SelectHouseLeaseImgPublish(acc, itemStart, sll.ToArray());
                    //服务器查询成功
                    if (dLeaseImgs.OperResult == OperResultEnum.Success)
                    {
                        if (itemStart == 1)
                        {
                            // times is set to the page count ceil(TotalRecordCount / _downDataNum)
                            // minus the page already being processed. Example with 450 rows and
                            // 200 per page: the count is 3, times becomes 2, and pages 2 and 3
                            // follow. A total of 200 gives 1, which is set to 0. A total of 0
                            // gives 0, which drops to -1, so the loop stops after this pass.
                            times = (dLeaseImgs.TotalRecordCount % _downDataNum == 0) ? dLeaseImgs.TotalRecordCount / _downDataNum : dLeaseImgs.TotalRecordCount / _downDataNum + 1;
                            if (times == 1)
                            {
                                times = 0;
                            }
                            else
                            {
                                times--;
                            }
                        }
                        int saveCount = 0;
                        foreach (var item in dLeaseImgs.Items)
                        {
                            ClientModel.T_BZ_HouseLeaseImgPublish m = new ClientModel.T_BZ_HouseLeaseImgPublish();

                            m.CustId = item.CustId;
                            m.PubTime = item.PubTime;
                            m.SiteId = item.SiteId;
                            m.TargetImgUrl = item.TargetImgUrl;
                            m.LeaId = item.LeaId;
                            m.LeaImgId = item.LeaImgId;
                            m.LeaPubId = item.LeaPubId;

                            ClientDAL.T_BZ_HouseLeaseImgPublish bz = new ClientDAL.T_BZ_HouseLeaseImgPublish();
                            // Deleting by LeaPubId before Add turns a repeated download into a
                            // replace and avoids a second copy. An id that Convert.ToInt32 cannot
                            // convert throws, and the outer catch then ends the whole download.
                            bz.Delete(Convert.ToInt32(m.LeaPubId));
                            bz.Add(m);

                            if (bz != null)
                            {
                                saveCount++;
                            }
                        }
                        // itemStart advances only after a successful page. After a failed call the
                        // next pass asks for the same page again, and that failed pass still uses
                        // up one of the counted passes.
                        itemStart++;
                        result = true;
                    }
                    else
                    {
                        // If page 1 fails, times is already 0, so the loop ends and the method
                        // returns false.
                        continue;
                    }
                }

            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
            }
            return result;

        }


        /// <summary>
        /// Trade version of the paged image-publish download. The PubTime bound and the server
        /// query are limited to the ids from getTopTradeIds when that string is not empty. The
        /// max-time query runs before the try block, so an exception from it or from getTopTradeIds
        /// reaches the caller instead of being logged.
        /// </summary>
        public static bool DownHouseTradeImgPublish2(Account acc)
        {
            bool result = false;
            int itemStart = 1;
            long times = 1;
            
            string maxPublishTime = "1900-01-01 00:00:00";
            string topTraIds = getTopTradeIds();
            string maxPublishTimeSql = string.Empty;

            if (!string.IsNullOrEmpty(topTraIds))
            {
                maxPublishTimeSql = "select Max(PubTime) from T_BZ_HouseTradeImgPublish where CustId=" + Customer.CustId+" and TraId in ("+topTraIds+")";
            }
            else
            {
                maxPublishTimeSql = "select Max(PubTime) from T_BZ_HouseTradeImgPublish where CustId=" + Customer.CustId;
            }
            
            DataTable dt1 = DbHelperOleDb.GetDataTable(maxPublishTimeSql);
            // The DBNull test covers the single row that Max returns over an empty set, and the
            // default time is kept in that case.
            if (dt1 != null && dt1.Rows.Count > 0 && dt1.Rows[0][0] != DBNull.Value)
            {
                maxPublishTime = dt1.Rows[0][0] + "";
            }
            List<SearchCondition> lst = new List<SearchCondition>();
            SearchCondition cod1 = new SearchCondition();
            cod1.Operator = ConditionOperatorType.小于;
            cod1.PropertyField = "PubTime";
            cod1.PropertyValue=maxPublishTime;
            lst.Add(cod1);
            //是否是默认库
            if (!string.IsNullOrEmpty(topTraIds))
            {
                SearchCondition cod2 = new SearchCondition();
                // 包含于 with the comma-joined id string restricts the server query to those trade
                // ids. This matches the "TraId in (...)" filter used for the local maximum above.
                cod2.Operator = ConditionOperatorType.包含于;
                cod2.PropertyField = "TraId";
                cod2.PropertyValue = topTraIds;
                lst.Add(cod2);
            }
            SearchResult<ServerModel.T_BZ_HouseTradeImgPublish> dTradeImgs = null;
            try
            {
                // Paging works the same way as in DownHouseLeaseImgPublish. Example with 401 rows:
                // the page count is 3, times becomes 2 after page 1, and three pages are fetched
                // in total.
                while (times-- > 0)
                {
                    dTradeImgs = ClientService.Service.HouseService.SelectTopHouseTradeImgPublish(acc, itemStart, lst.ToArray());
                    //服务器查询成功
                    if (dTradeImgs.OperResult == OperResultEnum.Success)
                    {
                        if (itemStart == 1)
                        {
                            times = (dTradeImgs.TotalRecordCount % _downDataNum == 0) ? dTradeImgs.TotalRecordCount / _downDataNum : dTradeImgs.TotalRecordCount / _downDataNum + 1;
                            if (times == 1)
                            {
                                times = 0;
                            }
                            else
                            {
                                times--;
                            }
                        }
                        int saveCount = 0;
                        foreach (ServerModel.T_BZ_HouseTradeImgPublish item in dTradeImgs.Items)
                        {
                            ClientModel.T_BZ_HouseTradeImgPublish info = new ClientModel.T_BZ_HouseTradeImgPublish();
                            info.CustId = item.CustId;
                            info.PubTime = item.PubTime;
                            info.SiteId = item.SiteId;
                            info.TargetImgUrl = item.TargetImgUrl;
                            info.TraId = item.TraId;
                            info.TraImgId = item.TraImgId;
                            info.TraPubImgId = item.TraPubImgId;

                            ClientDAL.T_BZ_HouseTradeImgPublish bz = new ClientDAL.T_BZ_HouseTradeImgPublish();
                            // The row keyed by TraPubImgId is removed before Add, so
                            // re-downloading a page replaces local rows instead of duplicating
                            // them.
                            bz.Delete(Convert.ToInt32(info.TraPubImgId));
                            bz.Add(info);
                            if (bz != null)
                            {
                                saveCount++;
                            }
                        }
                        itemStart++;
                        result = true;
                    }
                    else
                    {
                       continue;
                    }
                }
              
            }
            catch (Exception err)
            {
                Functions.WriteErrorLog(err.ToString());
              
            }
            return result;
        }

        /// <summary>
        /// Lease counterpart of DownHouseTradeImgPublish2. It limits both the local PubTime maximum
        /// and the server query to the ids from getTopLeaseIds when there are any, and uses
        /// SelectTopHouseLeaseImgPublish for the paged fetch. The code before the try block is not
        /// covered by its catch.
        /// </summary>
        public static bool DownHouseLeaseImgPublish2(Account acc) {
                          bool result = false;
            int itemStart = 1;
            long times = 1;

            string maxPublishTime = "1900-01-01 00:00:00";
            string topleaids = getTopLeaseIds();
            string maxPublishTimeSql = string.Empty;

            if (!string.IsNullOrEmpty(topleaids))
            {
                maxPublishTimeSql = "select Max(PubTime) from T_BZ_HouseLeaseImgPublish where CustId=" + Customer.CustId + " and LeaId in (" + topleaids + ")";
            }
            else
            {
                maxPublishTimeSql = "select Max(PubTime) from T_BZ_HouseLeaseImgPublish where CustId=" + Customer.CustId;
            }

            DataTable dt1 = DbHelperOleDb.GetDataTable(maxPublishTimeSql);
            if (dt1 != null && dt1.Rows.Count > 0 && dt1.Rows[0][0] != DBNull.Value)
            {
                maxPublishTime = dt1.Rows[0][0] + "";
            }
            List<SearchCondition> lst = new List<SearchCondition>();
            SearchCondition cod1 = new SearchCondition();
            cod1.Operator = ConditionOperatorType.小于;
            cod1.PropertyField = "PubTime";
            cod1.PropertyValue = maxPublishTime;
            lst.Add(cod1);
            //是否是默认库
            if (!string.IsNullOrEmpty(topleaids))
            {
                SearchCondition cod2 = new SearchCondition();
                cod2.Operator = ConditionOperatorType.包含于;
                cod2.PropertyField = "LeaId";
                cod2.PropertyValue = topleaids;
                lst.Add(cod2);
            }
            SearchResult<ServerModel.T_BZ_HouseLeaseImgPublish> dLeaseImgs = null;
            try
            {
                while (times-- > 0)
                {
                    dLeaseImgs = ClientService.Service.HouseService.SelectTopHouseLeaseImgPublish(acc, itemStart, lst.ToArray());
                    //服务器查询成功
                    if (dLeaseImgs.OperResult == OperResultEnum.Success)
                    {
                        if (itemStart == 1)
                        {
                            // Same page arithmetic as above. Example with 1000 rows at 200 per
                            // page: the count is 5 and times becomes 4, giving five calls in
                            // total.
                            times = (dLeaseImgs.TotalRecordCount % _downDataNum == 0) ? dLeaseImgs.TotalRecordCount / _downDataNum : dLeaseImgs.TotalRecordCount / _downDataNum + 1;
                            if (times == 1)
                            {
                                times = 0;
                            }
                            else
                            {
                                times--;
                            }
                        }
                        int saveCount = 0;
                        foreach (ServerModel.T_BZ_HouseLeaseImgPublish item in dLeaseImgs.Items)
                        {
                            ClientModel.T_BZ_HouseLeaseImgPublish info = new ClientModel.T_BZ_HouseLeaseImgPublish();
                            info.CustId = item.CustId;
                            info.PubTime = item.PubTime;
                            info.SiteId = item.SiteId;
                            info.TargetImgUrl = item.TargetImgUrl;
                            info.LeaId = item.LeaId;
                            info.LeaImgId = item.LeaImgId;
                            info.LeaPubId = item.LeaPubId;

                            ClientDAL.T_BZ_HouseLeaseImgPublish bz = new ClientDAL.T_BZ_HouseLeaseImgPublish();
                            // Local rows are keyed by LeaPubId: the old row is deleted and the
                            // server copy is added.
                            bz.Delete(Convert.ToInt32(info.LeaPubId));
                            bz.Add(info);
                            if (bz != null)
                            {
                                saveCount++;
                            }
                        }
                        itemStart++;
                        result = true;
                    }
                    else
                    {
                        continue;
                    }
                }

            }
            catch (Exception err)
            {
                Functions.WriteErrorLog(err.ToString());

            }
            return result;

        }
        #endregion


        /// <summary>
        /// 下载楼盘xml文件
        /// </summary>
        /// <param name="acc">当前登录用户</param>
        /// <param name="buildingXmlName">楼盘xml文件集合，如果参数为null或者参数数量为0，则不下载</param>
        /// <returns></returns>
        public static bool DownSpecifiedBuildingXML(Account acc, String[] buildingXmlName)
        {
            // Files are looked up by name in _relaseVer, and that field is read directly rather
            // than through RelaseVer. Nothing is downloaded unless the release list was loaded
            // earlier, for example through the RelaseVer property.
            bool result = false;

            if (buildingXmlName == null || buildingXmlName.Length == 0)
            {
                return false;
            }
            Ver ver = _relaseVer;
            if (ver != null)
            {
                WebClient client = new WebClient();
                string indexFilePath = BuildingXMLPath;
                // The target folder is created on demand so that File.WriteAllBytes below has a
                // directory to write into.
                if (!Directory.Exists(indexFilePath)) { Directory.CreateDirectory(indexFilePath); }
                string _buildingXML;
                for (int i = 0; i < buildingXmlName.Length; i++)
                {
                    _buildingXML = buildingXmlName[i];
                    // A VerItem matches when its Value equals the requested file name. Names with
                    // no entry, or whose entry has an empty ResUrl, are skipped without a
                    // download.
                    VerItem verItem = ver.Item.Find(c => c.Value == _buildingXML);
                    if (verItem != null && !string.IsNullOrEmpty(verItem.ResUrl))
                    {
                        // Up to three attempts are made per file. An exception moves on to the
                        // next attempt, while a call that returns (even with no bytes) ends the
                        // retries through break.
                        int times = 3;
                        while (times-- > 0)
                        {
                            try
                            {
                                string htmlFilePath = Path.Combine(indexFilePath, _buildingXML);
                                byte[] htmlData = client.DownloadData(verItem.ResUrl);
                                if (htmlData != null && htmlData.Length > 0)
                                {
                                    // The existing file is replaced only when the download
                                    // produced data. An empty response leaves the old copy in
                                    // place.
                                    if (File.Exists(htmlFilePath))
                                    {
                                        File.Delete(htmlFilePath);
                                    }
                                    File.WriteAllBytes(htmlFilePath, htmlData);
                                }
                                break;
                            }
                            catch { continue; }
                        }
                    }
                }

            }
            return result;
        }



        /// <summary>
        /// Returns the server VerItems under serverReleaseVerItem that need fetching. When
        /// isCheckFileExists is set, an entry is included if its Value file is missing under
        /// fileDir, or if fileDir did not exist and has just been created. Otherwise, an entry is
        /// included if _nativeRelaseVer has no item with the same Name and Value, or if that item's
        /// Version is lower.
        /// </summary>
        private static List<VerItem> _releaseVerCompare(string serverReleaseVerItem, bool isCheckFileExists, string fileDir)
        {
            List<VerItem> rwResult = new List<VerItem>();
            List<VerItem> serverReleaseVer = GetServerRelaseVer(serverReleaseVerItem);

            if (serverReleaseVer != null && serverReleaseVer.Count > 0)
            {
                foreach (VerItem msVersion in serverReleaseVer)
                {
                    // Null entries are skipped, so only real items reach the name and version
                    // checks.
                    if (msVersion == null) { continue; }
                    string verName = msVersion.Name;
                    string verValue = msVersion.Value;
                    if (isCheckFileExists)
                    {
                        if (Directory.Exists(fileDir))
                        {
                            string verFile = Path.Combine(fileDir, verValue);
                            if (!File.Exists(verFile))
                            {
                                rwResult.Add(msVersion);
                                continue;
                            }
                        }
                        else
                        {
                            Directory.CreateDirectory(fileDir);
                            rwResult.Add(msVersion);
                            continue;
                        }
                    }
                    // Without a local version list the method stops and returns only what the
                    // file-existence check has collected so far, even if more server items follow.
                    if (_nativeRelaseVer == null) { return rwResult; }
                    VerItem localVersion = _nativeRelaseVer.Item.Find(c => { return c.Name == verName && c.Value == verValue; });
                    if (localVersion != null)
                    {
                        float _localVerFloat = 0;
                        float _serverVerFloat = 0;
                        // A Version that float.TryParse cannot read counts as 0. Example: local
                        // "1.2" becomes 120 and server "1.25" becomes 125, so the server item is
                        // listed. A server version that fails to parse is never listed as newer.
                        float.TryParse(localVersion.Version, out _localVerFloat);
                        float.TryParse(msVersion.Version, out _serverVerFloat);
                        _localVerFloat *= 100;
                        _serverVerFloat *= 100;
                        if (_localVerFloat < _serverVerFloat)
                        {
                            rwResult.Add(msVersion);
                            continue;
                        }
                    }
                    else
                    {
                        rwResult.Add(msVersion);
                        continue;
                    }

                }
            }
            return rwResult;
        }



        public static bool LoadBuildingXMLToMem()
        {
            bool result = false;
            try
            {
                return result;
            }
            catch (Exception err)
            {
                Functions.WriteErrorLog(err.ToString());
                return result;
            }
        }
        /// <summary>
        /// 指定楼盘映射文件加载到缓存
        /// </summary>
        /// <param name="SiteId"></param>
        /// <param name="BuildingXML"></param>
        /// <returns></returns>
        public static bool LoadBuildingXMLToMem(long SiteId, string BuildingXML)
        {
            // A zero SiteId or an empty file name returns false. A site that is already cached
            // returns true without reading the file again.
            if (SiteId == 0 || string.IsNullOrEmpty(BuildingXML)) { return false; }
            if (SiteBuildingMappings.ContainsKey(SiteId)) { return true; }

            string indexDir = BasePubs.BuildingXMLPath;
            string buildingFilePath = Path.Combine(indexDir, BuildingXML);
            if (!File.Exists(buildingFilePath))
            {
                // A missing mapping file is downloaded first through DownSpecifiedBuildingXML,
                // using the shared Account. If that download fails, _siteBuildingMapping may throw
                // below and the method returns false.
                DownSpecifiedBuildingXML(Account, new string[] { BuildingXML });
            }
            try
            {
                Dictionary<long, BuildingTran> bSys = _siteBuildingMapping(buildingFilePath);
                // A null mapping leaves the cache unchanged, but the method still returns true.
                if (bSys != null)
                    SiteBuildingMappings[SiteId] = bSys;
                return true;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return false;
            }
        }

        #region 下载采集器配置更新文件
        /// <summary>
        /// 下载采集器配置更新文件
        /// </summary>
        /// <returns></returns>
        public static bool DownSynchConfigXML()
        {
            bool result = false;
            try
            {

                // isNewSynchXML is set once the download has been attempted, so later calls in the
                // same process return true at once. An exception leaves the flag unset, so the
                // next call tries again.
                if (isNewSynchXML) { return true; }

                string synchConfigUrl = SynchConfigUrl;


                string synchHouseXMLPath = SynchHouseXMLPath;
                //获取SynchConfig的下载路径
                string downloadSynchConfigUrl = "";
                // The version comparison also checks that the file named by each SynchConfig item
                // exists in the application directory. An empty list means nothing is new, and the
                // method returns true without setting the flag.
                List<VerItem> serverReleaseVer = _releaseVerCompare("SynchConfig", true, AppDomain.CurrentDomain.BaseDirectory);
                if (serverReleaseVer != null && serverReleaseVer.Count > 0)
                {
                    // Only the first item that needs updating is used. A null item or an empty
                    // ResUrl leaves downloadSynchConfigUrl empty.
                    VerItem msVersion = serverReleaseVer[0];
                    if (msVersion != null && !string.IsNullOrEmpty(msVersion.ResUrl))
                    {
                        downloadSynchConfigUrl = msVersion.ResUrl;
                    }
                }
                else
                {
                    return true;
                }





                Random rd = new Random();
                // A random number is appended as a query string so that each request URL differs,
                // which lowers the chance of a cached copy being served. The text is requested
                // with GB2312 passed to Functions.GetHtml.
                string synchXML = Functions.GetHtml(downloadSynchConfigUrl + "?" + rd.Next(), "GB2312");
                if (!string.IsNullOrEmpty(synchXML))
                {
                    // The local SynchConfig file is replaced only when the download returned text.
                    // An empty response keeps the old file but still sets the flag below.
                    if (!File.Exists(synchHouseXMLPath))
                    {
                        FileStream fs = File.Create(synchHouseXMLPath);
                        if (fs != null) { fs.Close(); }
                    }
                    else
                    {
                        File.Delete(synchHouseXMLPath);
                    }
                    File.WriteAllText(synchHouseXMLPath, synchXML);
                    result = true;
                }

                isNewSynchXML = true;
                return result;
            }
            catch (Exception err)
            {
                Functions.WriteErrorLog(err.ToString());
                return result;
            }
        }
        #endregion

        public static bool DownBuildingXMLAndLoadMem(Account acc)
        {
            return true;
        }


        public static string GetCityDomainFormServer()
        {
            string result = "";
            // Returns the server's city domain for the shared Account. Any result other than
            // Success yields an empty string.
            RowResult<string> rw = ClientService.Service.BaseService.GetCityDomain(ClientService.BasePubs.Account);
            if (rw.OperResult == OperResultEnum.Success)
            {
                result = rw.Obj;
            }
            return result;
        }


        /// <summary>
        /// 上传客户端日志
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="logs"></param>
        /// <returns></returns>
        public static bool UploadLog(Account acc, Byte[] logs)
        {
            try
            {
                // Calls with a null account or an empty log buffer return false without contacting
                // the server.
                if (acc == null || logs == null || logs.Length == 0) { return false; }
                RowResult<bool> rb = ClientService.Service.BaseService.UploadLog(acc, logs);
                if (rb == null) { return false; }
                if (rb.OperResult != OperResultEnum.Success)
                {
                    // A server-side failure is logged with the server's message, and the method
                    // reports false.
                    Functions.WriteErrorLog(rb.Message);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 获取服务器当前时间
        /// </summary>
        /// <param name="acc"></param>
        public static void GetCurrentServerTime(Account acc)
        {
            try
            {
                // On success the server time is stored in both ServerTime and serverCurrentTime.
                // DoServerCurrentTime keeps calling this method while serverCurrentTime is still
                // before 2000.
                RowResult<DateTime> rw = ClientService.Service.BaseService.GetCurrentTime(acc);
                if (rw.OperResult == OperResultEnum.Success)
                {
                    BasePubs.ServerTime = rw.Obj;
                    serverCurrentTime = rw.Obj;
                }
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
            }
        }


        /// <summary>
        /// 下载二手房图片
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="traId"></param>
        /// <param name="traImgId"></param>
        /// <returns></returns>
        public static OperatorResult<ImgField> DownHouseTradeImgs(Account acc, long traId, long[] traImgId)
        {
            // Passes the request straight to HouseService.SelectHouseTradeImgs and returns its
            // result unchanged.
            return HouseService.SelectHouseTradeImgs(acc, traId, traImgId);
        }

        public static OperatorResult<ImgField> DownHouseLeaseImgs(Account acc, long leaId, long[] leaImgId)
        {
            // Lease counterpart of DownHouseTradeImgs, passed straight to
            // HouseService.SelectHouseLeaseImgs.
            return HouseService.SelectHouseLeaseImgs(acc, leaId, leaImgId);
        }

        public static Ver GetVer()
        {
            Ver ver = null;
            try
            {
                // The random query string makes each version-file request URL unique. An empty
                // response or a parse failure gives null, which lets the Ver property try again on
                // its next access.
                Random rd = new Random();
                string xmlVer = Functions.GetHtml(VerUrl + "?" + rd.Next(), "UTF-8");
                if (!string.IsNullOrEmpty(xmlVer))
                {
                    ver = _buildingVer(xmlVer);
                }
                return ver;
            }
            catch (Exception err)
            {
                Functions.WriteErrorLog(err.ToString());
                return ver;
            }
        }

        /// <summary>
        /// 获取服务器版本
        /// </summary>
        /// <returns></returns>
        public static Ver GetReleaseVer()
        {
            Ver ver = null;
            try
            {
                Random rd = new Random();
                string xmlVer = Functions.GetHtml(ReleaseUrl + "?" + rd.Next(), "UTF-8");
                if (!string.IsNullOrEmpty(xmlVer))
                {
                    ver = _buildingVer(xmlVer);
                    // The raw release XML is saved as Release.xml in the application directory.
                    // The static constructor reads that file into _nativeRelaseVer, so the saved
                    // copy becomes the local version list at the next start rather than in the
                    // current process.
                    File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nativeReleaseName), xmlVer);
                }
                return ver;
            }
            catch (Exception err)
            {
                Functions.WriteErrorLog(err.ToString());
                return ver;
            }
        }

        /// <summary>
        /// Parses a version XML string into a Ver. Only /Ver/Item elements that have a Name
        /// attribute are kept, and Value, Version, LastModify, ResUrl and FileSize are copied when
        /// present, otherwise left at their defaults. Malformed XML is logged and returns null.
        /// </summary>
        public static Ver _buildingVer(string xmlFile)
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                // With XmlResolver set to null, the document cannot load external resources such
                // as DTDs or entities while it is parsed.
                xml.XmlResolver = null;
                xml.LoadXml(xmlFile);
                Ver ver = new Ver();

                XmlNodeList itemlst = xml.SelectNodes("/Ver/Item");
                List<VerItem> verLst = new List<VerItem>();
                foreach (XmlNode item in itemlst)
                {
                    VerItem verItem = new VerItem();
                    XmlElement xmlItem = item as XmlElement;
                    if (xmlItem.HasAttribute("Name"))
                    {
                        verItem.Name = xmlItem.GetAttribute("Name");
                        if (xmlItem.HasAttribute("Value"))
                        {
                            verItem.Value = xmlItem.GetAttribute("Value");
                        }
                        if (xmlItem.HasAttribute("Version"))
                        {
                            verItem.Version = xmlItem.GetAttribute("Version");
                        }
                        if (xmlItem.HasAttribute("LastModify"))
                        {
                            verItem.LastModify = xmlItem.GetAttribute("LastModify");
                        }

                        if (xmlItem.HasAttribute("ResUrl"))
                        {
                            verItem.ResUrl = xmlItem.GetAttribute("ResUrl");
                        }

                        if (xmlItem.HasAttribute("FileSize"))
                        {
                            verItem.FileSize = xmlItem.GetAttribute("FileSize");
                        }

                        verLst.Add(verItem);
                    }
                }
                ver.Item = verLst;
                return ver;
            }
            catch (Exception err)
            {
                Functions.WriteErrorLog(err.ToString());
                return null;
            }
        }

        /// <summary>
        /// 只保留逗号分隔列表中的数字ID
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private static string _safeIdList(string ids)
        {
            // Rebuilds a comma list from only those parts that parse as long. Example: " 12,
            // x,34," becomes "12,34". A null or empty input returns "".
            if (string.IsNullOrEmpty(ids)) { return ""; }
            List<string> parts = new List<string>();
            foreach (string part in ids.Split(','))
            {
                long id;
                if (long.TryParse(part.Trim(), out id))
                {
                    parts.Add(id.ToString());
                }
            }
            return string.Join(",", parts);
        }


        /// <summary>
        /// 本地二手房房源对比服务器的房源，如果服务器不存在，则删除本地二手房房源信息
        /// </summary>
        /// <param name="acc"></param>
        /// <returns></returns>
        public static bool CheckTradeHouse(Account acc)
        {
            // Returns true whenever no exception occurs, including when the server call fails or
            // returns nothing. Exceptions are logged and give false.
            try
            {
                List<string> ress = new List<string>();
                string sqlSelectTraId = "select TraId from T_BZ_HouseTrade where CustId=" + CustId;
                using (OleDbDataReader dr = DbHelperOleDb.ExecuteReader(sqlSelectTraId))
                {
                    if (dr != null)
                    {
                        int tempint = 0;
                        string tempwhere = "";
                        while (dr.Read())
                        {
                            // The ids are cut into batches of 400 rows, and a row with an empty id
                            // still counts towards the batch size. Example: 900 rows give batches
                            // of 400, 400 and 100. The trailing comma is removed before each batch
                            // is stored.
                            if (tempint == 400)
                            {
                                if (tempwhere.EndsWith(","))
                                {
                                    tempwhere = tempwhere.Substring(0, tempwhere.LastIndexOf(','));
                                }
                                ress.Add(tempwhere);
                                tempwhere = "";
                                tempint = 0;
                            }
                            string traId = dr["TraId"] + "";
                            if (!string.IsNullOrEmpty(traId))
                            {
                                tempwhere += (traId + ",");
                            }
                            tempint++;
                        }
                        // The last partial batch is flushed after the reader ends. With no rows,
                        // ress stays empty and the server is never called.
                        if (!string.IsNullOrEmpty(tempwhere))
                        {
                            tempwhere = tempwhere.Substring(0, tempwhere.LastIndexOf(','));
                            ress.Add(tempwhere);
                        }
                    }
                }
                if (ress.Count > 0)
                {
                    RowResult<string> compareRst = ClientService.Service.HouseService.CompareHouseTrade(acc, ress.ToArray());
                    if (compareRst != null)
                    {
                        if (compareRst.OperResult == OperResultEnum.Success)
                        {
                            if (!string.IsNullOrEmpty(compareRst.Obj) && !string.IsNullOrEmpty(compareRst.Obj))
                            {
                                // Only numeric ids from the server's reply are placed into the IN
                                // lists below.
                                string ids = _safeIdList(compareRst.Obj);
                                string deleteTradePubLogSql = "delete from T_BZ_HouseTradePublishLog where CustId=" + CustId + " and TraId in (" + ids + ")";
                                string deleteTradePubSql = "delete from T_BZ_HouseTradePublish    where  CustId=" + CustId + " and TraId in (" + ids + ")";
                                string deleteTradeImgPubLogSql = "delete from T_BZ_HouseTradeImgPublishLog where CustId=" + CustId + " and TraId in (" + ids + ")";
                                string deleteTradeImgPubSql = "delete from T_BZ_HouseTradeImgPublish where CustId=" + CustId + " and TraId in (" + ids + ")";
                                string deleteImgSql = "delete from T_BZ_HouseTradeImages where CustId=" + CustId + " and TraId in (" + ids + ")";
                                string deleteHouseTrade = "delete from T_BZ_HouseTrade where CustId=" + CustId + " and TraId in (" + ids + ")";

                                // The dependent tables are cleared first and T_BZ_HouseTrade last.
                                // The statements run one at a time with no transaction, so a
                                // failure part-way leaves the earlier deletes in place.
                                DbHelperOleDb.ExecuteSql(deleteTradePubLogSql);
                                DbHelperOleDb.ExecuteSql(deleteTradePubSql);
                                DbHelperOleDb.ExecuteSql(deleteTradeImgPubLogSql);
                                DbHelperOleDb.ExecuteSql(deleteTradeImgPubSql);
                                DbHelperOleDb.ExecuteSql(deleteImgSql);
                                DbHelperOleDb.ExecuteSql(deleteHouseTrade);


                            }
                        }

                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return false;
            }
        }

        /// <summary>
        ///  本地租房房源对比服务器的房源，如果服务器不存在，则删除本地出租房源信息
        /// </summary>
        /// <param name="acc"></param>
        /// <returns></returns>
        public static bool CheckLeaseHouse(Account acc)
        {
            // Same batching and return rules as CheckTradeHouse, applied to LeaId values in
            // T_BZ_HouseLease.
            try
            {
                List<string> ress = new List<string>();
                string sqlSelectLeaId = "select LeaId from T_BZ_HouseLease where CustId=" + CustId;
                using (OleDbDataReader dr = DbHelperOleDb.ExecuteReader(sqlSelectLeaId))
                {
                    if (dr != null)
                    {
                        int tempint = 0;
                        string tempwhere = "";
                        while (dr.Read())
                        {
                            if (tempint == 400)
                            {
                                if (tempwhere.EndsWith(","))
                                {
                                    tempwhere = tempwhere.Substring(0, tempwhere.LastIndexOf(','));
                                }
                                ress.Add(tempwhere);
                                tempwhere = "";
                                tempint = 0;
                            }
                            string leaId = dr["LeaId"] + "";
                            if (!string.IsNullOrEmpty(leaId))
                            {
                                tempwhere += (leaId + ",");
                            }
                            tempint++;
                        }
                        if (!string.IsNullOrEmpty(tempwhere))
                        {
                            tempwhere = tempwhere.Substring(0, tempwhere.LastIndexOf(','));
                            ress.Add(tempwhere);
                        }
                    }
                }
                if (ress.Count > 0)
                {
                    RowResult<string> compareRst = ClientService.Service.HouseService.CompareHouseLease(acc, ress.ToArray());
                    if (compareRst != null)
                    {
                        if (compareRst.OperResult == OperResultEnum.Success)
                        {
                            if (!string.IsNullOrEmpty(compareRst.Obj))
                            {
                                // A trailing comma in the reply is removed before _safeIdList,
                                // which would also drop the empty last part.
                                if (compareRst.Obj.EndsWith(","))
                                {
                                    compareRst.Obj = compareRst.Obj.Substring(0, compareRst.Obj.LastIndexOf(','));
                                }

                                string ids = _safeIdList(compareRst.Obj);
                                string deleteLeasePubLogSql = "delete from T_BZ_HouseLeasePublishLog where CustId=" + CustId + " and LeaId in (" + ids + ")";
                                string deleteLeasePubSql = "delete from T_BZ_HouseLeasePublish    where  CustId=" + CustId + " and LeaId in (" + ids + ")";
                                string deleteLeaseImgPubLogSql = "delete from T_BZ_HouseLeaseImgPublishLog where CustId=" + CustId + " and LeaId in (" + ids + ")";
                                string deleteLeaseImgPubSql = "delete from T_BZ_HouseLeaseImgPublish where CustId=" + CustId + " and LeaId in (" + ids + ")";
                                string deleteImgSql = "delete from T_BZ_HouseLeaseImages where CustId=" + CustId + " and LeaId in (" + ids + ")";
                                string deleteHouseLease = "delete from T_BZ_HouseLease where CustId=" + CustId + " and LeaId in (" + ids + ")";

                                // The lease publish logs, publishes, image publish records and
                                // images are deleted before the lease rows themselves. Each
                                // statement runs on its own.
                                DbHelperOleDb.ExecuteSql(deleteLeasePubLogSql);
                                DbHelperOleDb.ExecuteSql(deleteLeasePubSql);
                                DbHelperOleDb.ExecuteSql(deleteLeaseImgPubLogSql);
                                DbHelperOleDb.ExecuteSql(deleteLeaseImgPubSql);
                                DbHelperOleDb.ExecuteSql(deleteImgSql);
                                DbHelperOleDb.ExecuteSql(deleteHouseLease);
                            }
                        }

                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return false;
            }

        }

        /// <summary>
        /// 本地二手房发布房源对比服务器的发布房源，如果服务器不存在，则删除本地二手房发布房源信息
        /// </summary>
        /// <param name="acc"></param>
        /// <returns></returns>
        public static bool CheckTradeHousePublish(Account acc)
        {
            // Works like CheckTradeHouse but on publish ids, so only the publish log and publish
            // rows with the returned TraPubId values are removed.
            try
            {
                List<string> ress = new List<string>();
                string sqlSelectTraPubId = "select TraPubId from T_BZ_HouseTradePublish where CustId=" + CustId;
                using (OleDbDataReader dr = DbHelperOleDb.ExecuteReader(sqlSelectTraPubId))
                {
                    if (dr != null)
                    {
                        int tempint = 0;
                        string tempwhere = "";
                        while (dr.Read())
                        {
                            if (tempint == 400)
                            {
                                if (tempwhere.EndsWith(","))
                                {
                                    tempwhere = tempwhere.Substring(0, tempwhere.LastIndexOf(','));
                                }
                                ress.Add(tempwhere);
                                tempwhere = "";
                                tempint = 0;
                            }
                            string traPubId = dr["TraPubId"] + "";
                            if (!string.IsNullOrEmpty(traPubId))
                            {
                                tempwhere += (traPubId + ",");
                            }
                            tempint++;
                        }
                        if (!string.IsNullOrEmpty(tempwhere))
                        {
                            tempwhere = tempwhere.Substring(0, tempwhere.LastIndexOf(','));
                            ress.Add(tempwhere);
                        }
                    }
                }
                if (ress.Count > 0)
                {
                    RowResult<string> compareRst = ClientService.Service.HouseService.CompareHouseTradePublish(acc, ress.ToArray());
                    if (compareRst != null)
                    {
                        if (compareRst.OperResult == OperResultEnum.Success)
                        {
                            if (!string.IsNullOrEmpty(compareRst.Obj) && !string.IsNullOrEmpty(compareRst.Obj))
                            {
                                string ids = _safeIdList(compareRst.Obj);
                                string deleteTradePubLogSql = "delete from T_BZ_HouseTradePublishLog where CustId=" + CustId + " and TraPubId in (" + ids + ")";
                                string deleteTradePubSql = "delete from T_BZ_HouseTradePublish    where  CustId=" + CustId + " and TraPubId in (" + ids + ")";


                                // The log rows are deleted before the publish rows, in separate
                                // statements.
                                DbHelperOleDb.ExecuteSql(deleteTradePubLogSql);
                                DbHelperOleDb.ExecuteSql(deleteTradePubSql);
                            }
                        }

                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 本地出租发布房源对比服务器的发布房源，如果服务器不存在，则删除本地出租发布房源信息
        /// </summary>
        /// <param name="acc"></param>
        /// <returns></returns>
        public static bool CheckLeaseHousePublish(Account acc)
        {
            // Publish-id check for leases, keyed by LeaPubId, with the same batches of 400.
            try
            {
                List<string> ress = new List<string>();
                string sqlSelectLeaPubId = "select LeaPubId from T_BZ_HouseLeasePublish where CustId=" + CustId;
                using (OleDbDataReader dr = DbHelperOleDb.ExecuteReader(sqlSelectLeaPubId))
                {
                    if (dr != null)
                    {
                        int tempint = 0;
                        string tempwhere = "";
                        while (dr.Read())
                        {
                            if (tempint == 400)
                            {
                                if (tempwhere.EndsWith(","))
                                {
                                    tempwhere = tempwhere.Substring(0, tempwhere.LastIndexOf(','));
                                }
                                ress.Add(tempwhere);
                                tempwhere = "";
                                tempint = 0;
                            }
                            string leaPubId = dr["LeaPubId"] + "";
                            if (!string.IsNullOrEmpty(leaPubId))
                            {
                                tempwhere += (leaPubId + ",");
                            }
                            tempint++;
                        }
                        if (!string.IsNullOrEmpty(tempwhere))
                        {
                            tempwhere = tempwhere.Substring(0, tempwhere.LastIndexOf(','));
                            ress.Add(tempwhere);
                        }
                    }
                }
                if (ress.Count > 0)
                {
                    RowResult<string> compareRst = ClientService.Service.HouseService.CompareHouseLeasePublish(acc, ress.ToArray());
                    if (compareRst != null)
                    {
                        if (compareRst.OperResult == OperResultEnum.Success)
                        {
                            if (!string.IsNullOrEmpty(compareRst.Obj) && !string.IsNullOrEmpty(compareRst.Obj))
                            {
                                string ids = _safeIdList(compareRst.Obj);
                                string deleteLeasePubSql = "delete from T_BZ_HouseLeasePublish where CustId=" + CustId + " and LeaPubId in (" + ids + ")";
                                string deleteLeasePubLogSql = "delete from T_BZ_HouseLeasePublishLog    where  CustId=" + CustId + " and LeaPubId in (" + ids + ")";


                                // Here the publish rows are deleted before their log rows, the
                                // reverse of the trade version.
                                DbHelperOleDb.ExecuteSql(deleteLeasePubSql);
                                DbHelperOleDb.ExecuteSql(deleteLeasePubLogSql);
                            }
                        }

                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return false;
            }
        }


    }
}
