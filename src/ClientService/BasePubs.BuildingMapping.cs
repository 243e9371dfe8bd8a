/*
 * Keeps local OleDb copies of building mappings and house templates in step with the cloud
 * service, fetches one building profile, and downloads upgrade files with progress events. The two
 * bulk mapping downloads and the template download read the newest local LastModify as a
 * watermark, ask the server only for newer rows, and upsert what comes back. For scraped listings,
 * GetPublisherHouse passes the list to DealBuildingMapping, which keeps entries whose local row is
 * active and less than a day old by server time, and sends the rest in one batch through
 * GetCustBuildingMappingFromServer to be saved. The code reads shared static members _account,
 * CustId, serverCurrentTime and DownChange, and it calls DoServerCurrentTime before it reads
 * serverCurrentTime.
 */
using ClientDAL;
using ClientModel;
using HttpClientModel;
using IServerService;
using PubFunction;
using Service;
using ServerModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;

namespace ClientService
{
    /// <summary>
    /// 基础操作
    /// </summary>
    public static partial class BasePubs
    {
        #region 楼盘匹配

        /// <summary>
        /// 下载匹配标准小区
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public static bool DownStandardBuildingMapping(Account account)
        {
            bool isSucess = false;
            // tip is passed to the server query as it is. rep is 1, so the while loop below makes
            // one request and never retries.
            int tip = 1;
            long rep = 1;

            //如果同一个系统里面有多个公司，条件应该加上此条件
            //--标准小区--同一个系统只有一个公司,所以不用加此条件
            string startTime = "1900-01-01 00:00:00";
            // Only active standard rows (Source=1) set this watermark, so a newer custom row in
            // the same table cannot make this download skip standard changes.
            string maxSql = "select Max(LastModify) from T_BZ_BuildingMapping where Source=1 and RecordStates=1";

            // On an empty table Max yields a DBNull cell, and its ToString is empty, so startTime
            // stays at the 1900 floor and the whole active set is requested.
            DataTable dt = DbHelperOleDb.GetDataTable(maxSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                string endTime = dt.Rows[0][0].ToString();
                if (!string.IsNullOrEmpty(endTime))
                {
                    startTime = endTime;
                }
            }

            // The server is asked for rows with LastModifyTime strictly greater than the watermark
            // and RecordStates 1, so a row whose time equals the local maximum is not asked for
            // again.
            IServerService.SearchCondition[] arrSC = new IServerService.SearchCondition[2];
            IServerService.SearchCondition serchCondition = new IServerService.SearchCondition();
            serchCondition.Operator = IServerService.ConditionOperatorType.GreaterThan;
            serchCondition.PropertyField = "LastModifyTime";
            serchCondition.PropertyValue = startTime;

            IServerService.SearchCondition searchCondition1 = new IServerService.SearchCondition();
            searchCondition1.Operator = IServerService.ConditionOperatorType.Equal;
            searchCondition1.PropertyField = "RecordStates";
            searchCondition1.PropertyValue = "1";

            arrSC[0] = serchCondition;
            arrSC[1] = searchCondition1;

            IServerService.SearchResult<ServerModel.T_BZ_StandardBuildingMapping> STBuildingMapping = null;

            try
            {
                while (rep-- > 0)
                {
                    STBuildingMapping = Service.BaseService.SelectStandarBuildingMapping(account, tip, arrSC);
                    // This call comes after the request and before the rows are built, and each
                    // row then takes serverCurrentTime as its SupplyTime. That value starts the
                    // one-day freshness window.
                    DoServerCurrentTime();
                    // On any result other than Sucess nothing is written. With rep at 1 the method
                    // then returns false without logging.
                    if (STBuildingMapping.OperResult == IServerService.OperResultEnum.Sucess)
                    {                      
                        foreach (ServerModel.T_BZ_StandardBuildingMapping remote in STBuildingMapping.Items)
                        {
                            //不存在则新增标准新增小区匹配信息
                            ClientModel.T_BZ_BuildingMapping local = new ClientModel.T_BZ_BuildingMapping();
                            local.CustId = remote.CustId;
                            local.SiteId = remote.SiteId;
                            local.RegionCode = BackString(remote.RegionCode);
                            local.BuildingId = remote.BuildingId;
                            local.SiteBuildingId = BackString(remote.SiteBuildingId);
                            local.SiteBuildingName = BackString(remote.SiteBuildingName);
                            local.SiteBuildingAddress = BackString(remote.SiteBuildingAddress);
                            //原有数据为0的情况，已经改成， 1：标准 0：自定义
                            if (remote.Source == 1)
                            {
                                // All three branches store 1, so every row saved here is marked
                                // standard whatever Source the server sent, including 0 and any
                                // other value.
                                local.Source = remote.Source;
                            }
                            else if(remote.Source==0)
                            {
                                local.Source = 1;
                            }
                            else
                            {
                                local.Source = 1;
                            }

                            local.InsertTime = BackDateTime(remote.CreateTime);
                            local.LastModify = BackDateTime(remote.LastModifyTime);
                            local.SupplyTime = serverCurrentTime;
                            // RecordStates is forced to 1 because the query asked only for active
                            // rows, and GetLocalCustSnatchBuildingMapping accepts only 1 as valid.
                            local.RecordStates = 1;
                            local.Remark = BackString(remote.Remark);

                            ClientDAL.T_BZ_BuildingMapping dal = new ClientDAL.T_BZ_BuildingMapping();
                            // BuildingId plus SiteId is the upsert key. If a batch holds two
                            // remote rows with the same pair, the later one overwrites the
                            // earlier.
                            if (dal.Exists(local.BuildingId, local.SiteId))
                            {
                                dal.Update(local);
                            }
                            else
                            {
                                dal.Add(local);
                            }

                            // A 2 ms pause follows each row, so a batch of 500 rows adds about one
                            // second of sleep.
                            System.Threading.Thread.Sleep(2);
                        }
                        // This is set only after every returned row has been written, and an empty
                        // Items list still counts as success. An exception part way through leaves
                        // the earlier rows saved, logs the error and returns false.
                        isSucess = true;
                    }
                }

                return isSucess;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return isSucess;
            }
        }

        /// <summary>
        /// 下载匹配自定义小区
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public static bool DownCustBuildingMapping(Account account)
        {
            bool isSucess = false;
            int tip = 1;
            long rep = 1;
            //公司编号改为客户端的企业编号CustID
            string startTime = "1900-01-01 00:00:00";
            // This watermark covers only active custom rows (Source=2) of this client's CustId, so
            // it moves on its own apart from the standard watermark. CustId is appended directly
            // into the SQL text.
            string maxSql = "select Max(LastModify) from T_BZ_BuildingMapping where Source=2 and RecordStates=1 and CustId=" + CustId;

            DataTable dt = DbHelperOleDb.GetDataTable(maxSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                string endTime = dt.Rows[0][0].ToString();
                if (!string.IsNullOrEmpty(endTime))
                {
                    startTime = endTime;
                }
            }

            // There are three conditions: newer than the watermark, active, and owned by the same
            // CustId the watermark query used.
            IServerService.SearchCondition[] arrSC = new IServerService.SearchCondition[3];
            IServerService.SearchCondition serchCondition = new IServerService.SearchCondition();
            serchCondition.Operator = IServerService.ConditionOperatorType.GreaterThan;
            serchCondition.PropertyField = "LastModifyTime";
            serchCondition.PropertyValue = startTime;

            IServerService.SearchCondition searchCondition1 = new IServerService.SearchCondition();
            searchCondition1.Operator = IServerService.ConditionOperatorType.Equal;
            searchCondition1.PropertyField = "RecordStates";
            searchCondition1.PropertyValue = "1";

            IServerService.SearchCondition searchCondition2 = new IServerService.SearchCondition();
            searchCondition2.Operator = IServerService.ConditionOperatorType.Equal;
            searchCondition2.PropertyField = "CustId";
            searchCondition2.PropertyValue = CustId.ToString();

            arrSC[0] = serchCondition;
            arrSC[1] = searchCondition1;
            arrSC[2] = searchCondition2;
            IServerService.SearchResult<ServerModel.T_BZ_CustBuildingMapping> CSBuildingMapping = null;

            try
            {
                while (rep-- > 0)
                {
                    CSBuildingMapping = Service.BaseService.SelectCustBuildingMapping(account, tip, arrSC);
                    DoServerCurrentTime();
                    if (CSBuildingMapping.OperResult == IServerService.OperResultEnum.Sucess)
                    {
                        foreach (ServerModel.T_BZ_CustBuildingMapping remote in CSBuildingMapping.Items)
                        {
                            //不存在则新增云端小区匹配信息
                            ClientModel.T_BZ_BuildingMapping local = new ClientModel.T_BZ_BuildingMapping();
                            local.CustId = remote.CustId;
                            local.SiteId = remote.SiteId;
                            local.RegionCode = BackString(remote.RegionCode);
                            local.BuildingId = remote.BuildingId;
                            local.SiteBuildingId = BackString(remote.SiteBuildingId);
                            local.SiteBuildingName = BackString(remote.SiteBuildingName);
                            local.SiteBuildingAddress = BackString(remote.SiteBuildingAddress);
                            //原有数据为0的情况，已经改成， 2：云端自定义
                            if(remote.Source!=0)
                            {
                                // A nonzero Source is kept as sent and 0 becomes 2. The last
                                // branch is never reached because the first two cover every value,
                                // so a remote Source of 1 is stored as 1 even in this custom
                                // download.
                                local.Source = remote.Source;
                            }
                            else if(remote.Source==0)
                            {
                                local.Source = 2;
                            }
                            else
                            {
                                local.Source = 2;
                            }
                            local.InsertTime = BackDateTime(remote.CreateTime);
                            local.LastModify = BackDateTime(remote.LastModifyTime);
                            local.SupplyTime = serverCurrentTime;
                            local.Remark = BackString(remote.Remark);
                            local.RecordStates = 1;

                            ClientDAL.T_BZ_BuildingMapping dal = new ClientDAL.T_BZ_BuildingMapping();
                            // The standard and custom downloads write to the same table with the
                            // same BuildingId/SiteId key, so a custom row for a pair replaces a
                            // standard one, and the other way round.
                            if (dal.Exists(local.BuildingId, local.SiteId))
                            {
                                dal.Update(local);
                            }
                            else
                            {
                                dal.Add(local);
                            }
                        }
                        isSucess = true;
                    }
                }
                return isSucess;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return isSucess;
            }
        }

        /// <summary>
        /// 处理本地有的，和没有的楼盘匹配
        /// </summary>
        /// <param name="houseModel">抓取的房源</param>
        /// <param name="outLocalBuildMap">本地有小区匹配，则不需要再向服务端请求</param>
        /// <param name="outServerBuildMap">本地没有小区匹配，则需要调用服务向云端请求</param>
        /// <returns></returns>
        public static bool DealBuildingMapping(List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding> houseModel, out List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding> outLocalBuildMap, out List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding> outServerBuildMap)
        {
            // Both out lists are created before anything else, so callers get empty lists rather
            // than null, even for empty input or after an exception.
            outLocalBuildMap = new List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding>();
            outServerBuildMap = new List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding>();

            bool isDeal = false;
            try
            {
                // An empty list returns false without touching the server clock or the database.
                if (houseModel.Count > 0 && houseModel != null)
                {
                    // GetCurrentServerTime runs once before the lookups. Each lookup then does its
                    // own expiry comparison through ComparaCurrentServerTime.
                    GetCurrentServerTime(_account);

                    foreach (var model in houseModel)
                    {
                        var localHouseMdoel = new ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding();
                        //本地查找小区匹配的模型数据
                        if (GetLocalCustSnatchBuildingMapping(model, out localHouseMdoel))
                        {
                            //本地库有小区匹配的数据
                            outLocalBuildMap.Add(localHouseMdoel);
                        }
                        else
                        {
                            //本地没有，需向云端请求
                            outServerBuildMap.Add(model);
                        }
                    }
                    isDeal = true;
                }
                return isDeal;
            }
            catch
            {
                return isDeal;
            }
        }

        /// <summary>
        /// 请求云端，下载小区，返回的数据保存本地
        /// </summary>
        /// <param name="account"></param>
        /// <param name="arrModel"></param>
        /// <returns></returns>
        public static bool GetCustBuildingMappingFromServer(Account account, List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding> arrModel, out List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding> outBuildMapList)
        {
            bool isRight = false;
            outBuildMapList = new List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding>();
            try
            {
                // Each client entry is copied field by field into the server model. LastModify
                // goes through BackDateTime, and the other fields are copied as they are.
                List<ServerModel.T_BZ_CustBuildingMapping_SnatchBuilding> listModel = new List<ServerModel.T_BZ_CustBuildingMapping_SnatchBuilding>();
                List<ServerModel.T_BZ_CustBuildingMapping_SnatchBuilding> arrBuildMap = new List<ServerModel.T_BZ_CustBuildingMapping_SnatchBuilding>();

                if (arrModel != null && arrModel.Count > 0)
                {
                    GetCurrentServerTime(_account);

                    foreach (var item in arrModel)
                    {
                        ServerModel.T_BZ_CustBuildingMapping_SnatchBuilding model = new ServerModel.T_BZ_CustBuildingMapping_SnatchBuilding();
                        model.BuildingId = item.BuildingId;
                        model.LastModifyTime = BackDateTime(item.LastModify);
                        model.RegionCode = item.RegionCode;
                        model.SiteBuildingAddress = item.SiteBuildingAddress;
                        model.SiteBuildingId = item.SiteBuildingId;
                        model.SiteBuildingName = item.SiteBuildingName;
                        model.SiteId = item.SiteId;
                        model.Source = item.Source;

                        listModel.Add(model);
                    }

                    // All entries go in a single service call. Only the returned list drives the
                    // local writes, so an entry the server leaves out is neither saved nor deleted
                    // here.
                    arrBuildMap= Service.BaseService.SelectSnatch_CustBuildingMapping(account, listModel);
 
                    //保存本地数据库
                    DoServerCurrentTime();
                    // DoServerCurrentTime is called just above, before each saved row reads
                    // serverCurrentTime as its SupplyTime. That restarts the one-day window
                    // checked by ComparaCurrentServerTime.
                    foreach (var remote in arrBuildMap)
                    {
                        ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding local = new ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding();
                        local.BuildingId = remote.BuildingId;
                        local.SiteId = remote.SiteId;
                        local.SiteBuildingName = BackString(remote.SiteBuildingName);
                        local.SiteBuildingId = BackString(remote.SiteBuildingId);
                        local.SiteBuildingAddress = BackString(remote.SiteBuildingAddress);
                        local.RegionCode = BackString(remote.RegionCode);
                        local.LastModify = BackDateTime(remote.LastModifyTime);
                        local.SupplyTime = serverCurrentTime;
                        //原有数据为0的情况，已经改成， 2：云端自定义
                        if(remote.Source==0)
                        {
                            // Source 0 becomes 2 and any other value is kept. Only 1 and 2 lead to
                            // a database write below.
                            local.Source = 2;
                        }
                        else
                        {
                            local.Source = remote.Source;
                        }
                        var dal = new ClientDAL.T_BZ_CustBuildingMapping_SnatchBuilding();
                        //为空的表示查询不到这个小区,匹配失败
                        if (string.IsNullOrEmpty(local.SiteBuildingName))
                        {
                            // An empty SiteBuildingName marks a failed match. The stored row for
                            // that BuildingId and SiteId is deleted, and the entry is left out of
                            // outBuildMapList.
                            dal.Delete(local.BuildingId, local.SiteId);
                        }
                        else
                        {
                            // A matched entry is added to the output before the write, so an entry
                            // whose Source is neither 1 nor 2 is returned but never stored.
                            outBuildMapList.Add(local);
                            
                            if (dal.Exists(local.BuildingId, local.SiteId))
                            {
                                //1：标准小区
                                if (local.Source == 1)
                                {
                                    // Standard rows pass 0 as the customer argument and custom
                                    // rows pass this client's CustId. The same rule holds for
                                    // inserts below.
                                    dal.Update(local, 0);
                                }
                                //2：公司自定义小区
                                else if (local.Source == 2)
                                {
                                    dal.Update(local, CustId);
                                }
                            }
                            else
                            {
                                if (local.Source == 1)
                                {
                                    dal.Add(local, 0);
                                }
                                else if (local.Source == 2)
                                {
                                    dal.Add(local, CustId);
                                }
                            }
                        }
                    }
                    // true means the request returned and every row was handled. An empty or null
                    // input returns false without calling the server.
                    isRight = true;
                }

                return isRight;
            }
            catch (Exception ex)
            {
                //日志：下载服务器楼盘匹配失败
                Functions.WriteErrorLog(ex.ToString());
                return isRight;
            }
        }

        /// <summary>
        /// 根据用户抓取的小区，查找本地服务器下载保存的小区匹配表
        /// </summary>
        /// <param name="clientModel">用户抓取过来的房源信息</param>
        /// <returns></returns>
        public static bool GetLocalCustSnatchBuildingMapping(ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding clientModel,out ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding outModel)
        {
            outModel = new ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding();
            bool hava = false;
            bool isExpired = false;
            // The lookup reads T_BZ_BuildingMapping by BuildingId and SiteId, the same key the
            // bulk downloads upsert on, with both values joined into the SQL text. top 1 without
            // ORDER BY means a duplicated pair yields one unspecified row.
            string strSql = @"select top 1 Id,CustId,SiteId,RegionCode,BuildingId,SiteBuildingId,SiteBuildingName,SiteBuildingAddress,Source,InsertTime,LastModify,RecordStates,Remark,SupplyTime from T_BZ_BuildingMapping where BuildingId=" + clientModel.BuildingId + " and SiteId=" + clientModel.SiteId;
            try
            {
                var resSet = DbHelperOleDb.GetDataTable(strSql);
                // Once the query returns, outModel carries the input BuildingId and SiteId even
                // when false is returned, and Source and SupplyTime may also be set. Callers use
                // it only on true.
                outModel.BuildingId = clientModel.BuildingId;
                outModel.SiteId = clientModel.SiteId;
                if (resSet != null && resSet.Rows.Count > 0)
                {
                    // recordStates stays 0 when the column is empty, and that counts as invalid
                    // below.
                    int recordStates = 0;

                    // Empty cells are skipped rather than parsed. Text that still fails int.Parse
                    // or DateTime.Parse throws, and the catch logs it and returns false.
                    if (resSet.Rows[0]["Source"].ToString() != "")
                    {
                        outModel.Source = int.Parse(resSet.Rows[0]["Source"].ToString());
                    }
                    if (resSet.Rows[0]["SupplyTime"].ToString() != "")
                    {
                        outModel.SupplyTime = DateTime.Parse(resSet.Rows[0]["SupplyTime"].ToString());
                    }
                    if (resSet.Rows[0]["RecordStates"].ToString() != "")
                    {
                        recordStates = int.Parse(resSet.Rows[0]["RecordStates"].ToString());
                    }

                    // The age check runs before the active check. A row whose SupplyTime is more
                    // than one day behind server time is rejected even when active, so the caller
                    // asks the server again.
                    isExpired = ComparaCurrentServerTime(outModel.SupplyTime);
                    if (!isExpired)
                    {
                        //1表示有效数据
                        if (recordStates == 1)
                        {
                            hava = true;
                        }
                        else//无效数据，这个查询失败
                        {
                            return hava;
                        }
                    }
                    else
                    {//一天前的，保存本地的数据无效
                        return hava;
                    }

                    // The descriptive fields are copied only after the row has passed both checks.
                    // Empty cells leave the outModel defaults in place.
                    if (resSet.Rows[0]["SiteBuildingId"].ToString() != "")
                    {
                        outModel.SiteBuildingId = resSet.Rows[0]["SiteBuildingId"].ToString();
                    }
                    if (resSet.Rows[0]["SiteBuildingName"].ToString() != "")
                    {
                        outModel.SiteBuildingName = resSet.Rows[0]["SiteBuildingName"].ToString();
                    }
                    if (resSet.Rows[0]["SiteBuildingAddress"].ToString() != "")
                    {
                        outModel.SiteBuildingAddress = resSet.Rows[0]["SiteBuildingAddress"].ToString();
                    }
                    if (resSet.Rows[0]["RegionCode"].ToString() != "")
                    {
                        outModel.RegionCode = resSet.Rows[0]["RegionCode"].ToString();
                    }
                }
                return hava;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog("查询本地一条小区匹配信息出错：" + ex.ToString());
                return hava;
            }
        }
        #endregion

        #region 特殊业务判断：下载特殊业务的数据

        /// <summary>
        /// 下载房源模板
        /// </summary>
        /// <param name="acc"></param>
        /// <returns></returns>
        public static bool DownHouseTemplate(Account acc)
        {
            bool isRes = false;
            string startTime = "1900-01-01 00:00:00";
            // The watermark counts only live templates (Status 0) that look usable: HouseType and
            // RemarkType not negative, and TemplateLenth above zero.
            string maxSql = "select Max(LastModify) from T_BZ_HouseTemplate where Status=0 and HouseType>-1 and RemarkType>-1 and TemplateLenth>0";

            DataTable dt = DbHelperOleDb.GetDataTable(maxSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                string endTime = dt.Rows[0][0].ToString();
                if (!string.IsNullOrEmpty(endTime))
                {
                    startTime = endTime;
                }
            }

            // The server filter is only LastModify after the watermark plus Status 0. The type and
            // length tests from the watermark query are not sent.
            IServerService.SearchCondition[] arrSC = new IServerService.SearchCondition[2];
            IServerService.SearchCondition serchCondition = new IServerService.SearchCondition();
            serchCondition.Operator = IServerService.ConditionOperatorType.GreaterThan;
            serchCondition.PropertyField = "LastModify";
            serchCondition.PropertyValue = startTime;

            IServerService.SearchCondition searchCondition1 = new IServerService.SearchCondition();
            searchCondition1.Operator = IServerService.ConditionOperatorType.Equal;
            searchCondition1.PropertyField = "Status";
            searchCondition1.PropertyValue = "0";//删除的模板，下载下来也是没用的

            arrSC[0] = serchCondition;
            arrSC[1] = searchCondition1;

            // At most three requests are made. A non-success result tries again, a success breaks
            // out after saving, and an exception ends all attempts at once.
            int resTimes = 3;//重连3次
            IServerService.SearchResult<ServerModel.T_BZ_HouseTemplate> HouseTemplate = null;
            try
            {
                while (resTimes-- > 0)
                {

                    HouseTemplate = Service.BaseService.SelectHouseTemplate(acc, arrSC);

                    //数据不需要有服务器和本地对比时间限制
                    if (HouseTemplate.OperResult == IServerService.OperResultEnum.Sucess)
                    {


                        foreach (var remote in HouseTemplate.Items)
                        {
                            ClientModel.T_BZ_HouseTemplate localModel = new ClientModel.T_BZ_HouseTemplate();
                            localModel.Id = remote.Id;
                            localModel.HouseType = remote.HouseType;
                            // LastModify is stored as text with milliseconds, so the Max read on
                            // the next run keeps the same millisecond precision as the server
                            // value.
                            localModel.LastModify = remote.LastModify.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            localModel.Remark = remote.Remark;
                            localModel.RemarkType = remote.RemarkType;
                            localModel.Status = remote.Status;
                            localModel.TemplateLenth = remote.TemplateLenth;
                            localModel.TemplateName = remote.TemplateName;
                            localModel.TemplateType = remote.TemplateType;
                            localModel.TemplateValue = remote.TemplateValue;

                            ClientDAL.T_BZ_HouseTemplate clDal = new ClientDAL.T_BZ_HouseTemplate();

                            // A template with the same Id is deleted and then added again rather
                            // than updated, so every column is replaced from the server copy.
                            if (clDal.Exists(localModel.Id))
                            {
                                clDal.Delete(localModel.Id);
                            }
                            clDal.Add(localModel);
                        }
                        isRes = true;
                        break;
                    }
                }
                return isRes;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return isRes;
            }
        }

        /// <summary>
        /// 获取小区信息
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public static bool GetBuildingProfile(Account account, string buildingId)
        {
            bool isOk = false;
            try
            {
                // The query asks for the given BuildingID, RecordStatus 0, and a RegionCode Like
                // the customer's trimmed city.
                IServerService.SearchCondition[] arrSC = new IServerService.SearchCondition[3];
                IServerService.SearchCondition serchCondition = new IServerService.SearchCondition();
                serchCondition.Operator = IServerService.ConditionOperatorType.Equal;
                serchCondition.PropertyValue = buildingId ?? "";
                serchCondition.PropertyField = "BuildingID";
                IServerService.SearchCondition searchCondition1 = new IServerService.SearchCondition();
                searchCondition1.Operator = IServerService.ConditionOperatorType.Equal;
                searchCondition1.PropertyField = "RecordStatus";
                searchCondition1.PropertyValue = "0";

                IServerService.SearchCondition searchCondition2 = new IServerService.SearchCondition();
                searchCondition2.Operator = IServerService.ConditionOperatorType.Like;
                searchCondition2.PropertyField = "RegionCode";
                searchCondition2.PropertyValue = Customer.City.Trim() ?? "";
                arrSC[0] = serchCondition;
                arrSC[1] = searchCondition1;
                arrSC[2] = searchCondition2;

                ServerModel.T_BZ_Building building = new ServerModel.T_BZ_Building();
                ServerModel.T_BZ_Building outRemote = new ServerModel.T_BZ_Building();

                // long.Parse throws on a null, empty or non-numeric buildingId. The catch then
                // logs it and returns false before any server call.
                building.BuildingID = long.Parse(buildingId ?? "");
                outRemote = BaseService.SelectBuildingProfile(building, account, arrSC);


                ClientModel.T_BZ_Building clientModel = new ClientModel.T_BZ_Building();
                ClientDAL.T_BZ_Building clientDAL = new ClientDAL.T_BZ_Building();
                // Nothing is saved unless the server returns a non-empty Remark. In that case
                // BuildingID, Remark and Traffic are copied.
                if ((outRemote.Remark ?? "") != "")
                {
                    clientModel.BuildingID = outRemote.BuildingID;
                    clientModel.Remark = outRemote.Remark;
                    clientModel.Traffic = outRemote.Traffic;

                    string regionCode = Customer.City.Trim();
                    // The local Id is looked up by BuildingID and city. A positive Id updates that
                    // row's remark; any other result goes to UpDateBuildingProfile.
                    clientModel.Id = clientDAL.GetBuildingId(clientModel.BuildingID.ToString(), regionCode);
                    if (clientModel.Id > 0)
                    {
                        clientDAL.UpDateBuildingRemark(clientModel);
                    }
                    else
                    {
                        clientDAL.UpDateBuildingProfile(clientModel);
                    }
                    isOk = true;
                }
                return isOk;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return isOk;
            }
        }
        #endregion  

        #region 新增查询楼盘匹配小区方法

        /// <summary>
        /// 下拉的服务器时间是否已经大于当前时间一天
        /// </summary>
        /// <param name="currentTime">指定时间</param>
        /// <returns></returns>
        private static bool ComparaCurrentServerTime(DateTime currentTime)
        {
            // Returns true, meaning expired, when the given time is more than one day behind a
            // freshly read server time. For example, with server time 10:00, a SupplyTime of 09:00
            // the day before is expired, while 11:00 the day before is still fresh. On exception
            // it returns false, which callers treat as fresh.
            bool isSucess = false;
            try
            {
                DoServerCurrentTime();
                var serverTime = serverCurrentTime;
                if (serverTime.AddDays(-1) > currentTime)
                {
                    isSucess = true;
                }
                return isSucess;
            }
            catch
            {
                return isSucess;
            }
        }
        #endregion

        /// <summary>
        /// 发布房源抓取查询
        /// </summary>
        /// <param name="clientBuildMap">从服务器上新增的小区信息</param>
        /// <returns></returns>
        public static bool GetPublisherHouse(List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding> clientBuildMap)
        {
            //这些就是新增的楼盘匹配，根据条件重新查询下载这些小区信息
            bool isRefInfo = false;
            try
            {
                // The server time is fetched first, before the null and empty checks, so it runs
                // even for an empty list.
                GetCurrentServerTime(_account);

                if (clientBuildMap != null && clientBuildMap.Count > 0)
                {
                    List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding> localBuild = new List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding>();
                    List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding> serverBuild = new List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding>();
                    //需要保存的从云端下载过来的小区匹配信息
                    List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding> buildMapList = new List<ClientModel.T_BZ_CustBuildingMapping_SnatchBuilding>();

                    // The result of DealBuildingMapping is ignored, and the local hits in
                    // localBuild are not used further here. Only the misses in serverBuild are
                    // sent on.
                    DealBuildingMapping(clientBuildMap, out localBuild, out serverBuild);
                    //本地没有匹配小区的请求服务器，并且保存本地数据库
                    if (serverBuild != null && serverBuild.Count > 0)
                    {
                        // _account is filled by GetAccountInfos when still null, so a null account
                        // is not passed to the server request.
                        if (_account == null)
                            GetAccountInfos();

                        //调用服务端方法，保存本地服务器
                        GetCustBuildingMappingFromServer(_account, serverBuild, out buildMapList); 
                    }
                    // true is returned once a non-empty list has been processed, even if the
                    // server fetch failed. buildMapList is filled but not handed back.
                    isRefInfo = true;
                }
                return isRefInfo;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return isRefInfo;
            }
        }

        /// <summary>
        /// 获取区域名称   
        /// </summary>
        /// <param name="regionCode"></param>
        public static string GetRegionName(string regionCode)
        {
            string resultName = "";
            try
            {
                return resultName;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog("获取本地区域信息时出错：" + ex.ToString());
                return resultName;
            }
        }

        /// <summary>
        /// 下载升级程序
        /// </summary>
        /// <param name="url">下载地址</param>
        /// <param name="saveFileName">存放本地路径</param>
        /// <returns></returns>
        public static bool DownloadUpgradeFile(string url,string saveFileName)
        {
            bool isAbel = false;
            try
            {
                // Any earlier file at the target path is removed first. FileMode.Create below
                // would overwrite it as well.
                if (File.Exists(saveFileName))
                {
                    File.Delete(saveFileName);
                }

                // 设置参数
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                //发送请求并获取相应回应数据

                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                Stream responseStream = response.GetResponseStream();
                Stream stream = new FileStream(saveFileName, FileMode.Create);
                //获取大小
                long maxCount = response.ContentLength;
                // ContentLength is -1 when the response gives no length, so MaxCount can be -1.
                // Both counts are cast to int for the event.
                long nowCount = 0;
                // The body is copied in chunks of at most 1024 bytes. For example, a 2500-byte
                // file read as 1024, 1024 and 452 bytes reports CurrentNum 1024, 2048 and 2500
                // against MaxCount 2500.
                byte[] bArr = new byte[1024];
                int size = responseStream.Read(bArr, 0, bArr.Length);
                while (size > 0)
                {
                    nowCount = size + nowCount;

                    DownEventArgs args = new DownEventArgs();
                    args.CurrentNum = (int)nowCount;
                    args.MaxCount = (int)maxCount;
                    args.TableName = "正在下载升级程序";
                    string msg = "正在下载升级程序";
                    args.Description = msg;

                    // Progress is raised before each chunk is written, with null as sender. If
                    // there are no subscribers the copy still goes on.
                    if (DownChange != null)
                    {
                        DownChange(null, args);
                    }

                    stream.Write(bArr, 0, size);
                    size = responseStream.Read(bArr, 0, bArr.Length);
                }
                // Both streams are closed once a read returns 0, and only after that does the
                // method report true.
                stream.Close();
                responseStream.Close();

                isAbel= true;
            }
            catch (Exception ex)
            {
                // Any failure in the request, the response or the file writes is logged, and the
                // method returns false.
                Functions.WriteErrorLog(ex.ToString());
                isAbel= false;
            }
            return isAbel;
        }
    }
}
