/*
 * Copies reference and listing data from remote services into the local OleDb database, downloads
 * configuration card files to disk, and records customer and site logins on the server. Each table
 * download follows the same path. It reads the newest stored modification time from the local
 * table and sends it as a search condition. It then pages through the service results, sized by
 * the shared _downDataNum, and maps each server model onto its client model before writing it
 * through ClientDAL. The house trade and lease downloads differ in one way: their time window
 * starts from a per-user stored setting rather than the table maximum. The downloads return true
 * once any page succeeded and log exceptions instead of throwing them, except where their local
 * query sits outside the try block.
 */
using System;
using System.Net;
using System.Data;
using System.Text;
using System.Data.OleDb;
using System.Collections.Generic;

using IServerService;
using ClientModel;
using PubFunction;
using ServerModel;
using ClientDAL;
using System.IO;
namespace ClientService
{
    public static partial class BasePubs
    {
        #region 公共方法
        /// <summary>
        /// 从图片字典表中过滤删除 本地文件不存在的图片数据
        /// </summary>
        /// <param name="imgFieldList">数据集</param>
        /// <returns></returns>
        public static List<ImgField> GetExistHouseImagesList(List<ImgField> imgFieldList)
        {
            // Starts as null, so a null input list gives back null rather than an empty list.
            List<ImgField> ImgList = null;
            try
            {
                if (imgFieldList == null)
                {

                    return ImgList;
                }

                // A new list is built, so the caller's list is left unchanged.
                ImgList = new List<ImgField>();
                foreach (ImgField fieldItem in imgFieldList)
                {
                    // File.Exists returns false instead of throwing for null, empty or malformed
                    // paths, so such entries are silently dropped; only a null element throws,
                    // when its ImgPath is read.
                    if (File.Exists(fieldItem.ImgPath))
                    {
                        ImgList.Add(fieldItem);
                    }
                }
                return ImgList;

            }
            catch (Exception)
            {

                // After an exception, the items collected before the failing element are still
                // returned.
                return ImgList;
            }

        }

        /// <summary>
        /// Escapes a value for use inside a quoted SQL text literal.
        /// </summary>
        private static string EscapeSql(object value)
        {
            // Doubling each apostrophe keeps the value inside one quoted literal: it's becomes
            // it''s. A null object becomes an empty string through Convert.ToString. This only
            // helps inside quotes and does nothing for values placed in unquoted numeric
            // positions.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 数据下载 --楼盘
        /// </summary>
        /// <returns></returns>
        public static bool DownBuilding(Account acc)
        {
            // isSuccess stays false unless at least one page comes back with Success.
            bool isSuccess = false;
            int PageIndex = 1;
            // Set to 1 so the loop makes the first request; the real page count is known only from
            // the first response.
            Int64 PageCount = 1;

            #region 配置查询条件

            // Used when the local table has no matching rows, so the first run asks for everything
            // after this time.
            string topMinLastModifyTime = "1900-01-01 00:00:00";
            // LIKE with a trailing % matches every region code that begins with the customer's
            // city code.
            string strInfoLast = "select Max(LastModifyTime) from T_BZ_Building where RegionCode like '" + EscapeSql(Customer.City) + "%'";

            // This local query runs outside the try block below, so a database failure here
            // propagates to the caller instead of being logged.
            DataTable dtLast = DbHelperOleDb.GetDataTable(strInfoLast);


            if (dtLast != null && dtLast.Rows.Count > 0)
            {
                // Max over zero rows still yields one row holding DBNull, whose ToString is an
                // empty string; the check below keeps the default in that case.
                string val = dtLast.Rows[0][0].ToString();
                if (!string.IsNullOrEmpty(val))
                {
                    topMinLastModifyTime = val;
                }
            }

            // One condition carries the newest local timestamp to the server with the EQ operator;
            // how the service filters on it is decided on the server side.
            SearchCondition conditionBeforeTime = new SearchCondition();
            conditionBeforeTime.Operator = ConditionOperatorType.EQ;
            conditionBeforeTime.PropertyField = "LastModifyTime";
            conditionBeforeTime.PropertyValue = topMinLastModifyTime;
            SearchCondition[] searchCondition = new SearchCondition[] { conditionBeforeTime };
            #endregion

            #region 数据下载

            try
            {
                SearchResult<ServerModel.T_BZ_Building> result = null;
                // The test happens before the decrement. With the initial 1, the first pass runs
                // and leaves 0, so the loop ends after one page unless page 1 resets the count.
                while (PageCount-- > 0)
                {
                    // If the service returns null, reading OperResult throws, and the catch below
                    // logs it and returns the current isSuccess.
                    result = Service.BaseService.SelectBuilding(acc, PageIndex, searchCondition);

                    // On failure PageIndex does not advance, so the same page is requested again
                    // on the next pass if any count remains. If page 1 fails, the count is already
                    // 0 and the loop stops.
                    if (result.OperResult == OperResultEnum.Success)
                    {
                        if (PageIndex == 1)
                        {
                            //计算总页数
                            PageCount = result.TotalRecordCount % _downDataNum == 0 ? result.TotalRecordCount / _downDataNum : result.TotalRecordCount / _downDataNum + 1;
                            // PageCount now holds the page total rounded up; for example, 45
                            // records with a divisor of 20 give 45/20 = 2 plus 1 for the
                            // remainder, so 3. Both branches subtract the page just fetched: 3
                            // becomes 2 further passes, for pages 2 and 3. A total of 0 gives 0,
                            // then -1, and the loop ends.
                            if (PageCount == 1)
                            {
                                PageCount = 0;
                            }
                            else
                            {
                                PageCount--;
                            }
                        }

                        int Temp = 0;//用来记录该分页下共有多少条数据进行了存储
                        // Every item on the page is written locally before the next page is
                        // requested.
                        foreach (ServerModel.T_BZ_Building TempItem in result.Items)
                        {
                            ClientModel.T_BZ_Building localItem = new ClientModel.T_BZ_Building();
                            localItem.Addr = TempItem.Addr;
                            localItem.BuildingID = TempItem.BuildingID;
                            localItem.BuildingName = TempItem.BuildingName;
                            // The help key is computed locally from the building name with
                            // Functions.GetSpellFirst rather than downloaded.
                            localItem.HelpKey = Functions.GetSpellFirst(localItem.BuildingName);
                            // Stored as text with milliseconds; this is the value the Max query
                            // above reads back on the next run.
                            localItem.LastModifyTime = TempItem.LastModifyTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            localItem.RecordStatus = TempItem.RecordStatus;
                            localItem.RegionCode = TempItem.RegionCode;
                            localItem.ZoneId = TempItem.ZoneId;
                            localItem.PicCount = TempItem.PicCount;
                            localItem.SiteIds = TempItem.SiteIds ?? "";
                            localItem.FtBuildingId = TempItem.FtBuildingId;
                            // UsedNum is reset to 0 whether the row is updated or inserted, so a
                            // re-download clears the local count.
                            localItem.UsedNum = 0;
                            localItem.CustId = TempItem.CustId;
                            ClientDAL.T_BZ_Building C_T_BZ_Building = new ClientDAL.T_BZ_Building();
                            // Rows are matched on both BuildingID and RegionCode and updated in
                            // place if present; the other tables in this file delete and re-add
                            // instead.
                            if (C_T_BZ_Building.Exists(localItem.BuildingID, localItem.RegionCode))
                            {
                                C_T_BZ_Building.Update(localItem);
                            }
                            else
                            {
                                C_T_BZ_Building.Add(localItem);
                            }
                            ++Temp;//存储数量
                        }
                        // Set after any successful page, so a later page failing does not turn the
                        // result back to false.
                        isSuccess = true;
                        PageIndex++;
                    }
                }
                return isSuccess;
            }
            catch (Exception ex)
            {
                // Rows written before the exception stay in the local table; the return value only
                // says whether some page succeeded.
                Functions.WriteErrorLog(ex.ToString());
                return isSuccess;
            }

            #endregion
        }
        /// <summary>
        /// 数据下载--字典表
        /// </summary>
        /// <returns></returns>
        public static bool DownGeneral(Account acc)
        {
            bool isSuccess = false;
            int PageIndex = 1;
            Int64 PageCount = 1;
            // Unlike DownBuilding, this try also covers the local Max query, so a local database
            // error is logged and gives false.
            try
            {
                #region 配置查询条件 及获取本地字典表中下载最前修改时间


                string topMinLastModifyTime = "1900-01-01 00:00:00";
                // No filter here: the whole local dictionary table decides the starting timestamp.
                string strInfoLast = "select Max(LastModifyTime) from T_Dic_General";

                DataTable dtLast = DbHelperOleDb.GetDataTable(strInfoLast);


                if (dtLast != null && dtLast.Rows.Count > 0)
                {
                    string val = dtLast.Rows[0][0].ToString();
                    if (!string.IsNullOrEmpty(val))
                    {
                        topMinLastModifyTime = val;
                    }
                }

                // Same single EQ condition as the building download, carrying the newest local
                // LastModifyTime.
                SearchCondition conditionBeforeTime = new SearchCondition();
                conditionBeforeTime.Operator = ConditionOperatorType.EQ;
                conditionBeforeTime.PropertyField = "LastModifyTime";
                conditionBeforeTime.PropertyValue = topMinLastModifyTime;
                SearchCondition[] searchCondition = new SearchCondition[] { conditionBeforeTime };
                #endregion

                #region 数据下载
                SearchResult<ServerModel.T_Dic_General> result = null;
                // Paging works as in DownBuilding: the first response replaces the count with the
                // remaining number of pages.
                while (PageCount-- > 0)
                {
                    // A null result throws when OperResult is read and ends the whole download
                    // through the catch.
                    result = Service.BaseService.SelectDicGeneral(acc, PageIndex, searchCondition);
                    if (result.OperResult == OperResultEnum.Success)
                    {
                        if (PageIndex == 1)
                        {
                            //计算总页数
                            PageCount = result.TotalRecordCount % _downDataNum == 0 ? result.TotalRecordCount / _downDataNum : result.TotalRecordCount / _downDataNum + 1;
                            if (PageCount == 1)
                            {
                                PageCount = 0;
                            }
                            else
                            {
                                PageCount--;
                            }
                        }

                        int Temp = 0;//用来记录该分页下共有多少条数据进行了存储
                        foreach (ServerModel.T_Dic_General TempItem in result.Items)
                        {
                            ClientModel.T_Dic_General localItem = new ClientModel.T_Dic_General();
                            localItem.CreateTime = TempItem.CreateTime;
                            localItem.DicClass = TempItem.DicClass;
                            localItem.DicCode = TempItem.DicCode;
                            localItem.DicId = TempItem.DicId;
                            // Formatted with milliseconds so the next run's Max query sees the
                            // same precision the server sent.
                            localItem.LastModifyTime = TempItem.LastModifyTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            localItem.DicTitle = TempItem.DicTitle;
                            localItem.OrderCol = TempItem.OrderCol;
                            localItem.Remark = TempItem.Remark;
                            // StaId is cast explicitly to decimal to fit the client model's field
                            // type.
                            localItem.StaId = (decimal)TempItem.StaId;
                            ClientDAL.T_Dic_General C_T_Dic_General = new ClientDAL.T_Dic_General();
                            // Any local row with this DicId is removed before the new one is
                            // added, so repeats on the server replace rather than duplicate.
                            C_T_Dic_General.Delete(localItem.DicId);
                            C_T_Dic_General.Add(localItem);
                            ++Temp;//存储数量
                        }
                        // Advanced only on success; a failed page is asked for again while passes
                        // remain.
                        ++PageIndex;
                        isSuccess = true;
                    }
                }
                return isSuccess;
                #endregion
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                // The failure is logged and pages already stored remain.
                return isSuccess;
            }
        }
        /// <summary>
        /// 数据下载--区划
        /// </summary>
        /// <returns></returns>
        public static bool DownRegion(Account acc)
        {
            // Same incremental pattern as the other downloads, applied to the region table.
            bool isSuccess = false;
            int PageIndex = 1;
            Int64 PageCount = 1;

            #region 配置查询条件

            string topMinLastModifyTime = "1900-01-01 00:00:00";
            // The whole local region table is searched for its newest LastModifyTime, with no city
            // filter.
            string strInfoLast = "select Max(LastModifyTime) from T_Sys_Region";

            // Outside the try, so an exception from this local query reaches the caller.
            DataTable dtLast = DbHelperOleDb.GetDataTable(strInfoLast);


            if (dtLast != null && dtLast.Rows.Count > 0)
            {
                string val = dtLast.Rows[0][0].ToString();
                if (!string.IsNullOrEmpty(val))
                {
                    topMinLastModifyTime = val;
                }
            }

            SearchCondition conditionBeforeTime = new SearchCondition();
            conditionBeforeTime.Operator = ConditionOperatorType.EQ;
            conditionBeforeTime.PropertyField = "LastModifyTime";
            conditionBeforeTime.PropertyValue = topMinLastModifyTime;
            SearchCondition[] searchCondition = new SearchCondition[] { conditionBeforeTime };
            #endregion

            #region 数据下载

            try
            {

                SearchResult<ServerModel.T_Sys_Region> result = null;
                while (PageCount-- > 0)
                {
                    // Pages through SelectSysRegion with the same single timestamp condition.
                    result = Service.BaseService.SelectSysRegion(acc, PageIndex, searchCondition);

                    if (result.OperResult == OperResultEnum.Success)
                    {
                        if (PageIndex == 1)
                        {
                            //计算总页数
                            PageCount = result.TotalRecordCount % _downDataNum == 0 ? result.TotalRecordCount / _downDataNum : result.TotalRecordCount / _downDataNum + 1;
                            if (PageCount == 1)
                            {
                                PageCount = 0;
                            }
                            else
                            {
                                PageCount--;
                            }
                        }

                        // Each region is mapped field by field, including the x and y values.
                        int Temp = 0;//用来记录该分页下共有多少条数据进行了存储
                        foreach (ServerModel.T_Sys_Region TempItem in result.Items)
                        {
                            ClientModel.T_Sys_Region localItem = new ClientModel.T_Sys_Region();
                            localItem.PhoneHead = TempItem.PhoneHead;
                            localItem.PostCode = TempItem.PostCode;
                            localItem.PY = TempItem.PY;
                            localItem.RecordStatus = TempItem.RecordStatus;
                            localItem.RegionCode = TempItem.RegionCode;
                            localItem.RegionFullCode = TempItem.RegionFullCode;
                            localItem.RegionFullName = TempItem.RegionFullName;
                            localItem.RegionId = TempItem.RegionId;
                            localItem.RegionLevel = TempItem.RegionLevel;
                            localItem.RegionName = TempItem.RegionName;
                            localItem.LastModifyTime = TempItem.LastModifyTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            localItem.x = TempItem.x;
                            localItem.y = TempItem.y;
                            ClientDAL.T_Sys_Region C_T_Sys_Region = new ClientDAL.T_Sys_Region();
                            // RegionId is converted to Int64 for Delete; the old row goes first,
                            // so the Add that follows replaces it.
                            C_T_Sys_Region.Delete(Convert.ToInt64(localItem.RegionId));
                            C_T_Sys_Region.Add(localItem);
                            ++Temp;//存储数量
                        }
                        ++PageIndex;
                        isSuccess = true;
                    }
                }
                return isSuccess;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return isSuccess;
            }

            #endregion
        }

        /// <summary>
        /// Downloads site records incrementally on LastModify. It matches the city exactly, not by
        /// prefix as the building download does, and its local query runs before the try block.
        /// </summary>
        public static bool DownSites(Account acc)
        {
            bool isSuccess = false;
            int PageIndex = 1;
            Int64 PageCount = 1;

            #region 配置查询条件

            string topMinLastModifyTime = "1900-01-01 00:00:00";
            // City is compared with = and escaped, so only rows for exactly this city set the
            // starting time.
            string strInfoLast = "select Max(LastModify) from T_BZ_Sites where City='" + EscapeSql(Customer.City) + "'";

            DataTable dtLast = DbHelperOleDb.GetDataTable(strInfoLast);


            if (dtLast != null && dtLast.Rows.Count > 0)
            {
                string val = dtLast.Rows[0][0].ToString();
                if (!string.IsNullOrEmpty(val))
                {
                    topMinLastModifyTime = val;
                }
            }

            SearchCondition conditionBeforeTime = new SearchCondition();
            conditionBeforeTime.Operator = ConditionOperatorType.EQ;
            // The site tables use the column name LastModify, so the condition names that field
            // rather than LastModifyTime.
            conditionBeforeTime.PropertyField = "LastModify";
            conditionBeforeTime.PropertyValue = topMinLastModifyTime;
            SearchCondition[] searchCondition = new SearchCondition[] { conditionBeforeTime };
            #endregion

            #region 数据下载

            try
            {
                //从数据库下载数据
                SearchResult<ServerModel.T_BZ_Sites> result = null;
                while (PageCount-- > 0)
                {
                    // Site data comes from SiteService rather than BaseService; the paging logic
                    // is the same.
                    result = Service.SiteService.SelectSites(acc, PageIndex, searchCondition);

                    if (result.OperResult == OperResultEnum.Success)
                    {
                        if (PageIndex == 1)
                        {
                            //计算总页数
                            PageCount = result.TotalRecordCount % _downDataNum == 0 ? result.TotalRecordCount / _downDataNum : result.TotalRecordCount / _downDataNum + 1;
                            if (PageCount == 1)
                            {
                                PageCount = 0;
                            }
                            else
                            {
                                PageCount--;
                            }
                        }

                        int Temp = 0;//用来记录该分页下共有多少条数据进行了存储
                        foreach (ServerModel.T_BZ_Sites TempItem in result.Items)
                        {
                            ClientModel.T_BZ_Sites localItem = new ClientModel.T_BZ_Sites();
                            localItem.BuyMonths = TempItem.BuyMonths;
                            localItem.BuyPersons = TempItem.BuyPersons;
                            localItem.City = TempItem.City;
                            localItem.ConfigCard = TempItem.ConfigCard;
                            localItem.CreateTime = TempItem.CreateTime;
                            localItem.HomePage = TempItem.HomePage;
                            localItem.IP = TempItem.IP;
                            // Stored with milliseconds, like the other timestamps, for the next
                            // Max query.
                            localItem.LastModify = TempItem.LastModify.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            localItem.LoginPage = TempItem.LoginPage;
                            localItem.Need = TempItem.Need;
                            localItem.Remark = TempItem.Remark;
                            localItem.RegPage = TempItem.RegPage;
                            localItem.SiteId = TempItem.SiteId;
                            localItem.SiteName = TempItem.SiteName;
                            localItem.Status = TempItem.Status;
                            localItem.UnitPrice = TempItem.UnitPrice;
                            // A null BuildingXML is stored as an empty string.
                            localItem.BuildingXML = TempItem.BuildingXML ?? "";
                            ClientDAL.T_BZ_Sites T_BZ_Sitesdal = new ClientDAL.T_BZ_Sites();
                            // Deleting by SiteId before Add makes each download replace the local
                            // copy.
                            T_BZ_Sitesdal.Delete(localItem.SiteId);
                            T_BZ_Sitesdal.Add(localItem);
                            ++Temp;//存储数量
                        }
                        ++PageIndex;
                        isSuccess = true;
                    }
                }
                return isSuccess;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return isSuccess;
            }

            #endregion
        }
        /// <summary>
        /// 获取网站信息
        /// </summary>
        /// <returns></returns>
        public static bool DownCustomerSites(Account acc)
        {
            // Downloads the customer's own site accounts with the same paging; the local query
            // runs outside the try block.
            bool isSuccess = false;
            int PageIndex = 1;
            Int64 PageCount = 1;

            #region 配置查询条件

            string topMinLastModifyTime = "1900-01-01 00:00:00";
            // CustId is placed into the SQL unquoted and without EscapeSql, so it must format as a
            // plain number.
            string strInfoLast = "select Max(LastModify) from T_BZ_CustomerSite where CustId=" + Customer.CustId;

            DataTable dtLast = DbHelperOleDb.GetDataTable(strInfoLast);


            if (dtLast != null && dtLast.Rows.Count > 0)
            {
                string val = dtLast.Rows[0][0].ToString();
                if (!string.IsNullOrEmpty(val))
                {
                    topMinLastModifyTime = val;
                }
            }

            SearchCondition conditionBeforeTime = new SearchCondition();
            conditionBeforeTime.Operator = ConditionOperatorType.EQ;
            conditionBeforeTime.PropertyField = "LastModify";
            conditionBeforeTime.PropertyValue = topMinLastModifyTime;
            SearchCondition[] searchCondition = new SearchCondition[] { conditionBeforeTime };
            #endregion

            #region 数据下载
            try
            {
                //从数据库下载数据
                SearchResult<ServerModel.T_BZ_CustomerSite> result = null;
                while (PageCount-- > 0)
                {
                    // Pages through SelectCustomerSite with the newest local LastModify for this
                    // customer.
                    result = Service.SiteService.SelectCustomerSite(acc, PageIndex, searchCondition);

                    if (result.OperResult == OperResultEnum.Success)
                    {
                        if (PageIndex == 1)
                        {
                            //计算总页数
                            PageCount = result.TotalRecordCount % _downDataNum == 0 ? result.TotalRecordCount / _downDataNum : result.TotalRecordCount / _downDataNum + 1;
                            if (PageCount == 1)
                            {
                                PageCount = 0;
                            }
                            else
                            {
                                PageCount--;
                            }
                        }

                        int Temp = 0;//用来记录该分页下共有多少条数据进行了存储
                        foreach (ServerModel.T_BZ_CustomerSite TempItem in result.Items)
                        {
                            ClientModel.T_BZ_CustomerSite localItem = new ClientModel.T_BZ_CustomerSite();
                            localItem.BeginTime = TempItem.BeginTime;
                            localItem.CreateTime = TempItem.CreateTime;
                            localItem.CSId = TempItem.CSId;
                            localItem.CustId = TempItem.CustId;
                            localItem.EndTime = TempItem.EndTime;
                            localItem.HouseLeaseCount = TempItem.HouseLeaseCount;
                            localItem.HouseTrade = TempItem.HouseTrade;
                            localItem.IP = TempItem.IP;
                            localItem.LastModify = TempItem.LastModify.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            localItem.Num = TempItem.Num;
                            localItem.SiteAccount = TempItem.SiteAccount;
                            localItem.SiteId = TempItem.SiteId;
                            // The downloaded password is passed through Functions.Encrypt with a
                            // fixed key string before storing, so the local SitePassword column
                            // holds the encrypted form.
                            localItem.SitePassword = Functions.Encrypt(TempItem.SitePassword, "ENCRYPTION_KEY");
                            localItem.Status = TempItem.Status;
                            localItem.UnitPrice = TempItem.UnitPrice;
                            localItem.UsedTime = TempItem.UsedTime;
                            ClientDAL.T_BZ_CustomerSite C_T_BZ_CustomerSite = new ClientDAL.T_BZ_CustomerSite();
                            // Rows are keyed by the pair CustId and SiteId; the matching row is
                            // removed and then re-added.
                            C_T_BZ_CustomerSite.Delete(localItem.CustId, localItem.SiteId);
                            C_T_BZ_CustomerSite.Add(localItem);
                            ++Temp;//存储数量
                        }
                        ++PageIndex;
                        isSuccess = true;
                    }
                }
                // True if any page succeeded; pages written before a later failure remain stored.
                return isSuccess;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return isSuccess;
            }
            #endregion
        }
        /// <summary>
        /// 获取客户信息
        /// </summary>
        /// <returns></returns>
        public static bool GetCustomerInfo(Account acc)
        {
            // Stays false unless the service reports Success.
            bool result = false;

            try
            {
                // A null response throws when OperResult is read; the catch logs it and returns
                // false.
                RowResult<ServerModel.T_BZ_Customer> customer = Service.BaseService.SelectCustomer(acc);
                if (customer.OperResult == OperResultEnum.Success)
                {
                    // The shared _customer is replaced only on success; on failure the earlier
                    // value is kept.
                    _customer = customer.Obj;
                    result = true;
                }


                return result;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return result;
            }
        }

        /// <summary>
        /// 增一条记录
        /// </summary>
        /// <param name="acc"></param>
        /// <returns></returns>
        public static RowResult<long> AddLoginLog(Account acc)
        {
            // No try block: exceptions from GetMacAddress or the service call reach the caller.
            ServerModel.T_BZ_CustomerLogin log = new ServerModel.T_BZ_CustomerLogin();
            log.IP = "";
            // LogTime and ExetTime both take the current time from separate DateTime.Now calls, so
            // they can differ by a few ticks.
            log.LogTime = DateTime.Now;
            // Type 1 is used for this customer login; AddSitesLogin writes type 2.
            log.LogType = 1;
            log.ExetTime = DateTime.Now;
            log.Mac = GetMacAddress();
            RowResult<long> result = Service.BaseService.AddCustomerLogin(acc, log);
            return result;
        }

        /// <summary>
        /// 更新登录的时间
        /// </summary>
        /// <param name="logtype"></param>
        /// <returns></returns>
        public static RowResult<long> updateExetTimeTime(Account acc, long logtype)
        {

            // Returns null when the service call throws, so callers must check for null as well as
            // for OperResult.
            RowResult<long> result = null;
            try
            {
                // The logtype argument is passed straight through to UpdateExetTimeTime.
                result = Service.BaseService.UpdateExetTimeTime(acc, logtype);
            }
            catch (Exception ex)
            {
                PubFunction.Functions.WriteErrorLog(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Records a site login with LogType 2 and the given site id; like AddLoginLog it has no
        /// try block, so service exceptions propagate.
        /// </summary>
        public static RowResult<long> AddSitesLogin(Account acc, long siteId)
        {
            ServerModel.T_BZ_SitesLogin log = new ServerModel.T_BZ_SitesLogin();
            log.IP = "";
            log.LogTime = DateTime.Now;
            log.LogType = 2;
            log.ExetTime = DateTime.Now;
            log.Siteid = siteId;
            RowResult<long> result = Service.SiteService.AddSitesLogin(acc, log);
            return result;
        }


        /// <summary>
        /// 下载最新的组合证配置
        /// </summary>
        /// <returns></returns>
        public static bool DownConfigCard(Account acc)
        {
            // Stays false only if an exception escapes before result is set below.
            bool result = false;
            try
            {
                //第一步，比较
                List<VerItem> cardList = _releaseVerCompare("ConfigCard", true, ConfigPath);
                //第二步，下载
                if (cardList != null && cardList.Count > 0)
                {
                    // Only the Value of each non-null item with a non-empty Value is kept; these
                    // are the card names handed to the overload.
                    List<string> _lstNeedDown = new List<string>();

                    foreach (var itm in cardList)
                    {
                        if (itm != null && !string.IsNullOrEmpty(itm.Value))
                        {
                            _lstNeedDown.Add(itm.Value);
                        }
                    }
                    // When nothing differs, no download is attempted.
                    if (_lstNeedDown.Count > 0)
                    {
                        // The overload's result is replaced on the next statement, so it does not
                        // reach the caller.
                        result = DownConfigCard(acc, _lstNeedDown.ToArray());
                    }
                }
                // Any run that reaches here returns true, whether or not a download happened or
                // succeeded.
                result = true;
                return result;
            }
            catch (Exception ex)
            {

                // An exception from _releaseVerCompare or the overload is logged and false is
                // returned.
                Functions.WriteErrorLog(ex.ToString());
                return result;
            }
        }

        /// <summary>
        /// 下载指定的组合证配置
        /// 下载后的文件前缀为path
        /// </summary>
        /// <param name="cardNames"></param>
        /// <returns></returns>
        public static bool DownConfigCard(Account acc, params string[] cardNames)
        {
            bool result = false;
            try
            {
                // A null or empty name array returns false before touching the disk or the
                // network.
                if (cardNames == null || cardNames.Length == 0)
                    return result;

                #region 下载
                // Reads the shared _relaseVer; if it or its Item list is null, the Find below
                // throws and the outer catch returns false.
                Ver _newVer = _relaseVer;
                string _configPath = ConfigPath;

                // Creates the target directory so later writes do not fail on a missing folder.
                if (!Directory.Exists(_configPath))
                    Directory.CreateDirectory(_configPath);

                // The full directory path with exactly one trailing separator. The prefix check
                // below compares against it, so a sibling such as Config2 cannot pass as a child
                // of Config.
                string _configFullPath = Path.GetFullPath(_configPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

                // One WebClient is reused for every card in the loop.
                WebClient client = new WebClient();
                VerItem _verItem;
                byte[] _data;
                int _downLoadErrCount;
                string _surePath;

                foreach (var cardName in cardNames)
                {
                    // Empty names are skipped without counting as errors.
                    if (! string.IsNullOrEmpty(cardName))
                    {
                        // Finds the first version item whose Value equals the card name, using an
                        // exact, case-sensitive match.
                        _verItem = _newVer.Item.Find(w => w.Value == cardName);

                        // Items without a download URL are skipped.
                        if (_verItem != null && !string.IsNullOrEmpty(_verItem.ResUrl))
                        {
                            // Allows up to three attempts per card.
                            _downLoadErrCount = 3;//下载出现不了问题重复下载
                            // Post-decrement runs the body with counts 3, 2 and 1, giving three
                            // attempts before the test fails.
                            while (_downLoadErrCount-- > 0)
                            {
                                // Any exception from path handling, the download or the file write
                                // is swallowed and counts as one failed attempt.
                                try
                                {
                                    // Resolves the card name against the config directory, so
                                    // parts such as .. and rooted paths are resolved before the
                                    // check.
                                    _surePath = Path.GetFullPath(Path.Combine(_configPath, cardName));
                                    // A path that resolves outside the config directory is skipped
                                    // without downloading; for example, ..\x.xml lands in the
                                    // parent folder and fails the prefix test.
                                    if (!_surePath.StartsWith(_configFullPath, StringComparison.OrdinalIgnoreCase))
                                        break;

                                    // Fetches the whole file into memory from the version item's
                                    // URL.
                                    _data = client.DownloadData(_verItem.ResUrl);

                                    // A null or empty response writes nothing, and the break below
                                    // ends the retries for this card.
                                    if (_data != null && _data.Length > 0)
                                    {
                                        // Any existing file is deleted before the new bytes are
                                        // written.
                                        if (File.Exists(_surePath))
                                            File.Delete(_surePath);

                                        File.WriteAllBytes(_surePath, _data);
                                    }
                                    // Leaves the retry loop after one completed attempt; only
                                    // exceptions lead to another try.
                                    break;
                                }
                                catch { }
                            }
                        }
                    }
                }
                #endregion
                // True once the loop finishes, even if some cards were skipped or failed all three
                // attempts.
                result = true;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// 获取最后一次下载户型数据时间
        /// </summary>
        /// <param name="topMinLastModifyTime"></param>
        /// <returns></returns>
        private static string getHouseTradeLastModify(string topMinLastModifyTime)
        {
            // Returned when no earlier local record exists.
            string strModifyTime = "1900-01-01 00:00:00";

            StringBuilder strSql = new StringBuilder();

            strSql.Append("select Max(LastModify) from T_BZ_HouseTrade ");
            // Finds the newest local trade record strictly earlier than the given time. CustId
            // goes in unquoted, and only the time string is escaped.
            strSql.Append("where CustId=" + CustId + " and LastModify<'" + EscapeSql(topMinLastModifyTime) + "'");

            // Appending an empty string turns the StringBuilder into the query text.
            DataTable dtLast = DbHelperOleDb.GetDataTable(strSql + "");

            if (dtLast != null && dtLast.Rows.Count > 0)
            {
                // DBNull from an empty Max becomes an empty string here, so the default is kept.
                string val = dtLast.Rows[0][0].ToString();
                if (!string.IsNullOrEmpty(val))
                {
                    strModifyTime = val;
                }
            }
            // Always returns either the default or a non-empty database value, never an empty
            // string.
            return strModifyTime;
        }

        /// <summary>
        /// 获取最后一次下载租型数据时间
        /// </summary>
        /// <param name="topMinLastModifyTime"></param>
        /// <returns></returns>
        private static string getHouseLeaseLastModify(string topMinLastModifyTime)
        {
            // Same default as the trade version, used when no earlier lease record exists.
            string strModifyTime = "1900-01-01 00:00:00";

            StringBuilder strSql = new StringBuilder();

            strSql.Append("select Max(LastModify) from T_BZ_HouseLease ");
            // Newest local lease record before the given time for this CustId; the time is
            // escaped, the id is not.
            strSql.Append("where CustId=" + CustId + " and  LastModify<'" + EscapeSql(topMinLastModifyTime) + "'");

            DataTable dtLast = DbHelperOleDb.GetDataTable(strSql + "");


            if (dtLast != null && dtLast.Rows.Count > 0)
            {
                // DBNull becomes an empty string, which keeps the default value.
                string val = dtLast.Rows[0][0].ToString();
                if (!string.IsNullOrEmpty(val))
                {
                    strModifyTime = val;
                }
            }
            // Like the trade version, the result is never empty.
            return strModifyTime;
        }

        /// <summary>
        /// 获取下载的户型TraID列表
        /// </summary>
        /// <returns></returns>
        private static List<string> getHouseTradeTraIdList()
        {
            // Stays null when the query returns no rows, so callers see null rather than an empty
            // list.
            List<string> strIdList = null;
            try
            {
                // Takes up to 20 trade ids for the current customer, newest LastModify first.
                string strSql = "select top 20 TraId from T_BZ_HouseTrade where custid=" + Customer.CustId + " order by  LastModify desc";
                DataTable dt = DbHelperOleDb.GetDataTable(strSql + "");
                if (dt != null && dt.Rows.Count > 0)
                {
                    strIdList = new List<string>();
                    string strId = "";
                    foreach (DataRow row in dt.Rows)
                    {
                        strId = "";
                        strId = row[0].ToString();
                        // Null ids read as empty strings and are left out.
                        if (!string.IsNullOrEmpty(strId))
                        {
                            strIdList.Add(strId);
                        }
                    }
                }
                return strIdList;
            }
            catch
            {
                // On an exception this returns whatever was collected: null, or a partly filled
                // list.
                return strIdList;
            }
        }
        /// <summary>
        /// 获取下载的租型leaID列表
        /// </summary>
        /// <returns></returns>
        private static List<string> getHouseLeaseLeaIdList()
        {
            // Null when there are no rows or when the query fails.
            List<string> strIdList = null;
            try
            {
                // Takes up to 20 lease ids for the current customer, newest first.
                string strSql = "select top 20 LeaId from T_BZ_HouseLease where custid=" + Customer.CustId + " order by  LastModify desc";
                DataTable dt = DbHelperOleDb.GetDataTable(strSql + "");
                if (dt != null && dt.Rows.Count > 0)
                {
                    strIdList = new List<string>();
                    string strId = "";
                    foreach (DataRow row in dt.Rows)
                    {
                        strId = "";
                        strId = row[0].ToString();
                        // DBNull ids become empty strings and are skipped.
                        if (!string.IsNullOrEmpty(strId))
                        {
                            strIdList.Add(strId);
                        }
                    }
                }
                return strIdList;
            }
            catch
            {
                // Unlike the trade version, an exception always gives null, never a partial list.
                return null;
            }
        }
        /// <summary>
        /// 下载户型
        /// </summary>
        /// <returns></returns>
        public static bool DownHouseTrade(Account acc)
        {
            bool result = false;
            // Holds the newest local record time before the start point; it is sent as the EQ
            // condition.
            string _topLastModifyTime = ""; //做为执行下载的时间修改差，该字段是即将下载的数据中最新的记录时间

            string _modifyTime = "";
            // The start point comes from a stored global setting keyed by the user name plus
            // HouseTradeTime, with the default time as fallback.
            try
            {
                #region 查搜条件

                //获取设定的下载数据开始时间点设置
                _modifyTime = GetGlobolString(Customer.UserName + "HouseTradeTime", "1900-01-01 00:00:00");

                //获取下载数据截止时间点设置
                _topLastModifyTime = getHouseTradeLastModify(_modifyTime);


                // getHouseTradeLastModify never returns an empty string, so this check passes
                // whenever that call returns; the next check depends on what GetGlobolString gave
                // back.
                if (!string.IsNullOrEmpty(_topLastModifyTime))
                {
                    if (!string.IsNullOrEmpty(_modifyTime))
                    {

                        #region lastModify
                        // Two conditions on the same LastModify field go to the server: EQ with
                        // the newest earlier local time, and GE with the stored start time.
                        SearchCondition conditionBeforeTime = new SearchCondition();
                        conditionBeforeTime.Operator = ConditionOperatorType.EQ;
                        conditionBeforeTime.PropertyField = "LastModify";
                        conditionBeforeTime.PropertyValue = _topLastModifyTime ?? "";


                        SearchCondition conditionAfterTime = new SearchCondition();
                        conditionAfterTime.Operator = ConditionOperatorType.GE;
                        conditionAfterTime.PropertyField = "LastModify";
                        conditionAfterTime.PropertyValue = _modifyTime ?? "";

                        #endregion

                        SearchCondition[] searchCondition = new SearchCondition[] { conditionBeforeTime, conditionAfterTime };


                        #endregion

                        #region 数据下载


                        SearchResult<ServerModel.T_BZ_HouseTrade> searchResult = null;
                        int pageIndex = 1;
                        Int64 pageCount = 1;

                        // Same paging as the table downloads: the first successful response sets
                        // how many further pages to request.
                        while (pageCount-- > 0)
                        {
                            // A null search result throws here and ends the download through the
                            // catch.
                            searchResult = Service.HouseService.SelectHouseTrade(acc, pageIndex, searchCondition);

                            // A failed page is asked for again on the next pass, because pageIndex
                            // only moves on success.
                            if (searchResult.OperResult == OperResultEnum.Success)
                            {
                                if (pageIndex == 1)
                                {
                                    //计算总页数
                                    pageCount = searchResult.TotalRecordCount % _downDataNum == 0 ? searchResult.TotalRecordCount / _downDataNum : searchResult.TotalRecordCount / _downDataNum + 1;
                                    // The total pages are rounded up; for example, 45 records with
                                    // a divisor of 20 give 3, so 2 more passes follow page 1.
                                    if (pageCount == 1)
                                    {
                                        pageCount = 0;
                                    }
                                    else
                                    {
                                        pageCount--;
                                    }
                                }

                                int Temp = 0;//用来记录该分页下共有多少条数据进行了存储
                                foreach (ServerModel.T_BZ_HouseTrade houseTrade in searchResult.Items)
                                {
                                    // _doDownHouseTrade swallows its own exceptions, so one bad
                                    // record does not stop the rest of the page.
                                    _doDownHouseTrade(houseTrade);

                                    ++Temp;//存储数量
                                }
                                ++pageIndex;
                                // True after any successful page; records stored before a later
                                // failure are kept.
                                result = true;
                            }
                        }
                    }
                }


                return result;
            }
            catch (Exception ex)
            {
                // Only errors outside the per-record writer reach here, for example a failing
                // service call or local query.
                Functions.WriteErrorLog(ex.ToString());
                return result;
            }

            #endregion

        }
        /// <summary>
        /// 下载租型
        /// </summary>
        /// <returns></returns>
        public static bool DownHouseLease(Account acc)
        {
            bool result = false;

            // The newest local lease time before the start point, sent as the EQ condition.
            string _topLastModifyTime = ""; //做为执行下载的时间修改差，该字段是即将下载的数据中最新的记录时间

            string _modifyTime = "";
            // The start point is read from the global setting keyed by the user name plus
            // HouseLeaseTime.
            try
            {
                #region 查搜条件
                //获取设定的下载数据开始时间点设置
                _modifyTime = GetGlobolString(Customer.UserName + "HouseLeaseTime", "1900-01-01 00:00:00");

                //获取下载数据截止时间点设置
                _topLastModifyTime = getHouseLeaseLastModify(_modifyTime);


                // Always non-empty when getHouseLeaseLastModify returns; _modifyTime can still be
                // empty if the stored setting is empty.
                if (!string.IsNullOrEmpty(_topLastModifyTime))
                {
                    if (!string.IsNullOrEmpty(_modifyTime))
                    {

                        #region lastModify
                        // EQ carries the newest earlier local time and GE carries the start time,
                        // both on LastModify.
                        SearchCondition conditionBeforeTime = new SearchCondition();
                        conditionBeforeTime.Operator = ConditionOperatorType.EQ;
                        conditionBeforeTime.PropertyField = "LastModify";
                        conditionBeforeTime.PropertyValue = _topLastModifyTime ?? "";


                        SearchCondition conditionAfterTime = new SearchCondition();
                        conditionAfterTime.Operator = ConditionOperatorType.GE;
                        conditionAfterTime.PropertyField = "LastModify";
                        conditionAfterTime.PropertyValue = _modifyTime ?? "";
                        #endregion

                        #endregion
                        SearchCondition[] searchCondition = new SearchCondition[] { conditionBeforeTime, conditionAfterTime };

                        #region 数据下载

                        //返回字段下载指示
                        int downIndex = 1;

                        // Starts at 1 so the first page is requested; the first response resets it
                        // to the remaining page count.
                        Int64 pageCount = 1;

                        SearchResult<ServerModel.T_BZ_HouseLease> searchResult = null;

                        while (pageCount-- > 0)
                        {
                            // downIndex is the page number sent to the service and moves forward
                            // only after a successful page.
                            searchResult = Service.HouseService.SelectHouseLease(acc, downIndex, searchCondition);

                            if (searchResult.OperResult == OperResultEnum.Success)
                            {
                                if (downIndex == 1)
                                {
                                    //计算总页数
                                    pageCount = searchResult.TotalRecordCount % _downDataNum == 0 ? searchResult.TotalRecordCount / _downDataNum : searchResult.TotalRecordCount / _downDataNum + 1;
                                    // A single page drops straight to 0; more pages are reduced by
                                    // one for the page already fetched, and zero records gives -1,
                                    // which ends the loop.
                                    if (pageCount == 1)
                                    {
                                        pageCount = 0;
                                    }
                                    else
                                    {
                                        pageCount--;
                                    }
                                }

                                int Temp = 0;//用来记录该分页下共有多少条数据进行了存储
                                foreach (ServerModel.T_BZ_HouseLease houseLease in searchResult.Items)
                                {
                                    // Per-record failures are swallowed inside _doDownHouseLease
                                    // and do not end the page.
                                    _doDownHouseLease(houseLease);
                                    ++Temp;//存储数量
                                }
                                ++downIndex;
                                // Any successful page makes the method return true.
                                result = true;
                            }
                        }
                        #endregion
                    }
                }


                return result;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return result;
            }
        }

        /// <summary>
        /// 处理进一版下载户型函数
        /// </summary>
        /// <param name="houseTrade">一次数量的组件类型</param>
        private static void _doDownHouseTrade(ServerModel.T_BZ_HouseTrade houseTrade)
        {
            // Every exception in mapping or writing is swallowed, so the caller cannot tell that a
            // record was not stored.
            try
            {
                ClientModel.T_BZ_HouseTrade localItem = new ClientModel.T_BZ_HouseTrade();
                localItem.Area = houseTrade.Area;
                localItem.BirthYear = houseTrade.BirthYear;
                localItem.BuildingId = houseTrade.BuildingId;
                localItem.BuildingName = houseTrade.BuildingName;
                localItem.Cookroom = houseTrade.Cookroom;
                localItem.CreateTime = houseTrade.CreateTime;
                localItem.CustId = houseTrade.CustId;
                localItem.Deck = houseTrade.Deck;
                localItem.Direction = houseTrade.Direction;
                localItem.Floor = houseTrade.Floor;
                localItem.FloorCount = houseTrade.FloorCount;
                localItem.HollCount = houseTrade.HollCount;
                localItem.HouKind = houseTrade.HouKind;
                localItem.HouseCommend = houseTrade.HouseCommend;
                // Stored as text with milliseconds, the same format the other downloads use.
                localItem.LastModify = houseTrade.LastModify.ToString("yyyy-MM-dd HH:mm:ss.fff");
                localItem.TraId = houseTrade.TraId;
                localItem.LooCount = houseTrade.LooCount;
                localItem.Price = houseTrade.Price;
                localItem.RecordStatus = houseTrade.RecordStatus;
                localItem.Remark = houseTrade.Remark;
                localItem.RoomCount = houseTrade.RoomCount;
                localItem.Terrace = houseTrade.Terrace;
                // CooperationContent, HouseFixings, HouseFeatures and TraNo turn null into an
                // empty string; Remark is copied as it is, null included.
                if (houseTrade.CooperationContent == null)
                {
                    localItem.CooperationContent = "";
                }
                else
                {
                    localItem.CooperationContent = houseTrade.CooperationContent;
                }

                localItem.CooperationType = houseTrade.CooperationType;
                if (houseTrade.HouseFixings == null)
                {
                    localItem.HouseFixings = "";
                }
                else
                {
                    localItem.HouseFixings = houseTrade.HouseFixings;
                }
                if (houseTrade.HouseFeatures == null)
                {
                    localItem.HouseFeatures = "";
                }
                else
                {
                    localItem.HouseFeatures = houseTrade.HouseFeatures;
                }
                if (houseTrade.TraNo == null)
                {
                    localItem.TraNo = "";
                }
                else
                {
                    localItem.TraNo = houseTrade.TraNo;
                }
                ClientDAL.T_BZ_HouseTrade C_T_BZ_HouseTrade = new ClientDAL.T_BZ_HouseTrade();
                // The local row with this TraId is deleted first. If Add then throws, the record
                // stays missing locally until a later download returns it again.
                C_T_BZ_HouseTrade.Delete(localItem.TraId);
                C_T_BZ_HouseTrade.Add(localItem);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 处理进一版下载租型函数
        /// </summary>
        /// <param name="houseLease">一次数量的组件类型</param>
        private static void _doDownHouseLease(ServerModel.T_BZ_HouseLease houseLease)
        {
            // Exceptions are swallowed here as in the trade version.
            try
            {
                ClientModel.T_BZ_HouseLease localItem = new ClientModel.T_BZ_HouseLease();
                localItem.Area = houseLease.Area;
                localItem.Bail = houseLease.Bail;
                localItem.BirthYear = houseLease.BirthYear;
                localItem.BuildingId = houseLease.BuildingId;
                localItem.BuildingName = houseLease.BuildingName;
                localItem.Cookroom = houseLease.Cookroom;
                localItem.CreateTime = houseLease.CreateTime;
                localItem.CustId = houseLease.CustId;
                localItem.Deck = houseLease.Deck;
                localItem.Direction = houseLease.Direction;
                localItem.Floor = houseLease.Floor;
                localItem.FloorCount = houseLease.FloorCount;
                localItem.HollCount = houseLease.HollCount;
                localItem.HouKind = houseLease.HouKind;
                localItem.HouseCommend = houseLease.HouseCommend;
                // HouseFixings, CooperationContent, HouseFeatures and LeaNo map null to an empty
                // string; Remark is copied unchanged.
                if (houseLease.HouseFixings == null)
                {
                    localItem.HouseFixings = "";
                }
                else
                {
                    localItem.HouseFixings = houseLease.HouseFixings;
                }
                // Stored with millisecond precision as text.
                localItem.LastModify = houseLease.LastModify.ToString("yyyy-MM-dd HH:mm:ss.fff");
                localItem.LeaId = houseLease.LeaId;
                localItem.LeasePayway = houseLease.LeasePayway;
                localItem.LeaseWay = houseLease.LeaseWay;
                localItem.LooCount = houseLease.LooCount;
                localItem.Price = houseLease.Price;
                localItem.RecordStatus = houseLease.RecordStatus;
                localItem.Remark = houseLease.Remark;
                localItem.RoomCount = houseLease.RoomCount;
                localItem.Terrace = houseLease.Terrace;
                if (houseLease.CooperationContent == null)
                {
                    localItem.CooperationContent = "";
                }
                else
                {
                    localItem.CooperationContent = houseLease.CooperationContent;
                }

                localItem.CooperationType = houseLease.CooperationType;
                if (houseLease.HouseFeatures == null)
                {
                    localItem.HouseFeatures = "";
                }
                else
                {
                    localItem.HouseFeatures = houseLease.HouseFeatures;
                }
                if (houseLease.LeaNo == null)
                {
                    localItem.LeaNo = "";
                }
                else
                {
                    localItem.LeaNo = houseLease.LeaNo;
                }
                // UnitId exists on the lease model and is copied across; the trade mapping has no
                // such field.
                localItem.UnitId = houseLease.UnitId;

                ClientDAL.T_BZ_HouseLease C_T_BZ_HouseLease = new ClientDAL.T_BZ_HouseLease();
                // Delete by LeaId then Add replaces the local lease; a failed Add leaves it absent
                // until the next download returns it.
                C_T_BZ_HouseLease.Delete(localItem.LeaId);
                C_T_BZ_HouseLease.Add(localItem);
            }
            catch (Exception)
            {

            }
        } 
        #endregion

    }
}
