/*
 * Copies house trade and lease image records, their image files, and trade image publish records
 * from the server house service into the local OleDb tables and the application folder, and also
 * fetches and saves image bytes by path. Each Down* method first reads a high-water mark from the
 * local table, either the latest CreateTime or PubTime or the largest image id. It sends that mark
 * to the server as a "greater than" search condition, then pages through the results and writes
 * each record through the matching ClientDAL class. The number of pages comes from the first
 * page's TotalRecordCount, and a method returns true once any page has succeeded. Methods that
 * also receive image bytes write them to paths resolved by TryGetImgTarget, which accepts only
 * targets inside the application startup directory. GetHouseLeaseImgs and GetHouseTradeImgs fetch
 * bytes five paths per server call, and SaveImgs writes such a list to disk, pairing the nth byte
 * array with the nth path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ClientDAL;
using ClientModel;
using IServerService;
using PubFunction;
using ServerModel;

namespace ClientService
{
    public static partial class BasePubs
    {
        /// <summary>
        /// 更新房源图库
        /// </summary>
        public static bool DownHouseTradeImgInfo2(Account acc)
        {
            // Becomes true only after a page comes back Success, so a failed first page, or an
            // exception before any page succeeds, makes the method return false.
            bool ret = false;
            int currPage = 1;
            // Starts at 1 so the loop runs once to fetch page 1; the real page count is then set
            // from that page's TotalRecordCount.
            long totalPage = 1L;

            // Lower bound used when the local table has no matching rows, so a first sync requests
            // every record created after this time.
            var maxUpdateTime = "1900-01-01 00:00:00";

            // The id list is placed verbatim inside the SQL IN (...) list and is also sent as the
            // server In condition, so the local mark and the server query cover the same trades;
            // when it is null or empty, neither query filters on TraId.
            var topTraIdList = getTopTradeIds();
            string strSql2 = string.Empty;
            if (!string.IsNullOrEmpty(topTraIdList))
            {
                strSql2 =
                    "select Max(CreateTime) from T_BZ_HouseTradeImages where  CustId=" + Customer.CustId +
                    " and TraId in (" + topTraIdList + ")";
            }
            else
            {
                strSql2 =
                    "select Max(CreateTime) from T_BZ_HouseTradeImages where  CustId=" + Customer.CustId;
            }

            // Max over zero rows still returns one row holding DBNull, whose ToString is empty, so
            // the default lower bound above is kept in that case.
            var maxUpdateTimeTable = DbHelperOleDb.GetDataTable(strSql2);
            if (null != maxUpdateTimeTable && maxUpdateTimeTable.Rows.Count > 0)
            {
                var maxTimeStr = maxUpdateTimeTable.Rows[0][0].ToString();
                if (!string.IsNullOrEmpty(maxTimeStr))
                {
                    maxUpdateTime = maxTimeStr;
                }
            }

            var searchCon = new List<SearchCondition>();

            var timeSearchCon = new SearchCondition();
            // Strictly greater than, so records whose CreateTime equals the stored maximum are not
            // requested again.
            timeSearchCon.Operator = ConditionOperatorType.Greater;
            timeSearchCon.PropertyField = "CreateTime";
            timeSearchCon.PropertyValue = maxUpdateTime;

            searchCon.Add(timeSearchCon);

            if (!string.IsNullOrEmpty(topTraIdList))
            {
                var traInSearch = new SearchCondition();
                traInSearch.Operator = ConditionOperatorType.In;
                traInSearch.PropertyField = "TraId";
                traInSearch.PropertyValue = topTraIdList;

                searchCon.Add(traInSearch);
            }

            try
            {
                SearchResult<ServerModel.T_BZ_HouseTradeImages> houseTable = null;

                // Post-decrement: the test uses the old value and then lowers it. With 3 pages,
                // page 1 leaves totalPage at 2 after the adjustment below; passes then see 2 and
                // 1, fetching pages 2 and 3; the test on 0 ends the loop.
                while (totalPage-- > 0)
                {
                    // The page count below is computed with _downDataNum, so it matches the server
                    // only if the server pages by that same number of records.
                    houseTable = Service.HouseService.SelectTopHouseTradeImages(acc, currPage,
                        searchCon.ToArray());
                    // On failure currPage is not advanced but the pass count still drops, so the
                    // next pass requests the same page number again. If page 1 fails, totalPage is
                    // already 0 and the loop ends.
                    if (houseTable.OperResult == OperResultEnum.Success)
                    {
                        if (currPage == 1)
                        {
                            // Rounds up: with a page size of 20 and 45 records, 45 % 20 is 5, so
                            // the count is 45 / 20 + 1 = 3 pages.
                            totalPage = houseTable.TotalRecordCount%_downDataNum == 0
                                ? houseTable.TotalRecordCount/_downDataNum
                                : houseTable.TotalRecordCount/_downDataNum + 1;
                            // Removes the page already fetched from the count. A total of 0
                            // records gives -1, which fails the loop test; a total of 1 page gives
                            // 0.
                            if (totalPage == 1)
                                totalPage = 0;
                            else
                                totalPage--;
                        }

                        int i = 0;
                        foreach (ServerModel.T_BZ_HouseTradeImages item in houseTable.Items)
                        {
                            var table = new ClientModel.T_BZ_HouseTradeImages();
                            // CatalogId and RecordStatus are cast by number, so the local columns
                            // hold the same underlying values as the server enums.
                            table.CatalogId = (int) item.CatalogId;
                            table.CreateTime = item.CreateTime;
                            table.CustId = item.CustId;
                            table.FileName = item.FileName;
                            table.IP = item.IP;
                            table.Path = item.Path;
                            table.RecordStatus = (long) item.RecordStatus;
                            table.Size = item.Size;
                            table.Title = item.Title;
                            table.TraId = item.TraId;
                            table.TraImgId = item.TraImgId;

                            // Deleting by TraImgId before Add replaces a row that is already
                            // stored instead of adding a second copy; Convert.ToInt32 throws if
                            // the id does not fit in an int, which ends the run through the catch
                            // below.
                            var dal = new ClientDAL.T_BZ_HouseTradeImages();
                            dal.Delete(Convert.ToInt32(table.TraImgId));
                            dal.Add(table);
                            i ++;
                        }

                        // Advances only after a successful page has been stored.
                        currPage++;
                        ret = true;
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                // Rows written before the exception stay in the local table; ret reports whether
                // any page had already succeeded.
                Functions.WriteErrorLog(ex.ToString());
                return ret;
            }
        }


        /// <summary>
        /// 更新房源图库
        /// </summary>
        public static bool DownHouseLeaseImgInfo2(Account acc)
        {
            bool ret = false;
            int currPage = 1;
            long totalPage = 1L;

            var maxUpdateTime = "1900-01-01 00:00:00";

            // Lease counterpart of the trade method above: the same high-water mark, paging and
            // replace steps, keyed on LeaId and LeaImgId and using getTopLeaseIds for the id list.
            var topLeaIdList = getTopLeaseIds();
            string strSql2 = string.Empty;
            if (!string.IsNullOrEmpty(topLeaIdList))
            {
                strSql2 =
                    "select Max(CreateTime) from T_BZ_HouseLeaseImages where CustId=" + Customer.CustId + " and LeaId in (" + topLeaIdList +
                    ")";
            }
            else
            {
                strSql2 =
                    "select Max(CreateTime) from T_BZ_HouseLeaseImages where CustId=" + Customer.CustId;
            }

            // An empty result from Max becomes DBNull, whose text is empty, so the 1900 default
            // stays in force.
            var maxUpdateTimeTable = DbHelperOleDb.GetDataTable(strSql2);
            if (null != maxUpdateTimeTable && maxUpdateTimeTable.Rows.Count > 0)
            {
                var maxTimeStr = maxUpdateTimeTable.Rows[0][0].ToString();
                if (!string.IsNullOrEmpty(maxTimeStr))
                {
                    maxUpdateTime = maxTimeStr;
                }
            }

            var searchCon = new List<SearchCondition>();

            var timeSearchCon = new SearchCondition();
            timeSearchCon.Operator = ConditionOperatorType.Greater;
            timeSearchCon.PropertyField = "CreateTime";
            timeSearchCon.PropertyValue = maxUpdateTime;

            searchCon.Add(timeSearchCon);

            // Adds an In condition on LeaId only when there is a top-lease list, matching the IN
            // clause in the local query above.
            if (!string.IsNullOrEmpty(topLeaIdList))
            {
                var leaInSearch = new SearchCondition();
                leaInSearch.Operator = ConditionOperatorType.In;
                leaInSearch.PropertyField = "LeaId";
                leaInSearch.PropertyValue = topLeaIdList;

                searchCon.Add(leaInSearch);
            }

            try
            {
                SearchResult<ServerModel.T_BZ_HouseLeaseImages> houseTable = null;

                // Same pass counting as the trade version: one pass for page 1, then one for each
                // remaining page.
                while (totalPage-- > 0)
                {
                    houseTable = Service.HouseService.SelectTopHouseLeaseImages(acc, currPage,
                        searchCon.ToArray());
                    if (houseTable.OperResult == OperResultEnum.Success)
                    {
                        if (currPage == 1)
                        {
                            // Ceiling division by _downDataNum, followed by subtracting the page
                            // just fetched.
                            totalPage = houseTable.TotalRecordCount%_downDataNum == 0
                                ? houseTable.TotalRecordCount/_downDataNum
                                : houseTable.TotalRecordCount/_downDataNum + 1;
                            if (totalPage == 1)
                                totalPage = 0;
                            else
                                totalPage--;
                        }

                        int i = 0;
                        foreach (ServerModel.T_BZ_HouseLeaseImages item in houseTable.Items)
                        {
                            var table = new ClientModel.T_BZ_HouseLeaseImages();
                            table.CatalogId = (int) item.CatalogId;
                            table.CreateTime = item.CreateTime;
                            table.CustId = item.CustId;
                            table.FileName = item.FileName;
                            table.IP = item.IP;
                            table.Path = item.Path;
                            table.RecordStatus = (long) item.RecordStatus;
                            table.Size = item.Size;
                            table.Title = item.Title;
                            table.LeaId = item.LeaId;
                            table.LeaImgId = item.LeaImgId;

                            // Delete then Add keyed on LeaImgId keeps a single local row per image
                            // id when a record is downloaded again.
                            var dal = new ClientDAL.T_BZ_HouseLeaseImages();
                            dal.Delete(Convert.ToInt32(table.LeaImgId));
                            dal.Add(table);
                            i ++;
                        }

                        currPage++;
                        ret = true;
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return ret;
            }
        }


        /// <summary>
        /// 获取图片集
        /// </summary>
        public static List<byte[]> GetHouseLeaseImgs(Account acc, string[] imgPaths)
        {
            // A null or empty path array returns null rather than an empty list, so callers must
            // check for null.
            if (null != imgPaths && imgPaths.Length > 0)
            {
                int pags = 0;
                // Number of five-path batches, rounded up: 12 paths give 12 / 5 + 1 = 3 batches.
                pags = imgPaths.Length%5 == 0 ? imgPaths.Length/5 : imgPaths.Length/5 + 1;
                var ret = new List<byte[]>();
                for (int i = 0; i < pags; i ++)
                {
                    var downImgPaths = new List<string>();
                    // Batch i covers indexes i*5 up to, but not including, i*5+5, clipped to the
                    // array length; with 12 paths the batches are 0–4, 5–9 and 10–11.
                    var beg = i*5;
                    var end = i*5 + 5;
                    if (end >= imgPaths.Length)
                    {
                        end = imgPaths.Length;
                    }

                    for (int j = beg; j < end; j ++)
                    {
                        downImgPaths.Add(imgPaths[j]);
                    }

                    // Stops the loop if a batch has no paths.
                    if (downImgPaths.Count == 0)
                    {
                        break;
                    }

                    // One server call per batch of up to five paths.
                    var imgs = Service.HouseService.DownHouseLeaseImg(acc, downImgPaths.ToArray());
                    if (null != imgs)
                    {
                        // Results are appended in batch order. The list lines up index for index
                        // with imgPaths only when every batch returns one entry per path; a null
                        // batch adds nothing, and later images then sit at lower indexes.
                        ret.AddRange(imgs);
                    }
                }

                return ret;
            }
            // Reached only for a null or empty imgPaths.
            return null;
        }


        /// <summary>
        /// 获取图片集
        /// </summary>
        public static List<byte[]> GetHouseTradeImgs(Account acc, string[] imgPaths)
        {
            // Trade counterpart of GetHouseLeaseImgs; a null or empty path array returns null.
            if (null != imgPaths && imgPaths.Length > 0)
            {
                int pags = 0;
                // Five paths per server call, rounded up: 7 paths give 2 batches, covering indexes
                // 0–4 and 5–6.
                pags = imgPaths.Length%5 == 0 ? imgPaths.Length/5 : imgPaths.Length/5 + 1;
                var ret = new List<byte[]>();
                for (int i = 0; i < pags; i ++)
                {
                    var downImgPaths = new List<string>();
                    var beg = i*5;
                    var end = i*5 + 5;
                    if (end >= imgPaths.Length)
                    {
                        end = imgPaths.Length;
                    }

                    for (int j = beg; j < end; j ++)
                    {
                        downImgPaths.Add(imgPaths[j]);
                    }

                    if (downImgPaths.Count == 0)
                    {
                        break;
                    }

                    // Each batch is sent to the trade image download call, and any non-null result
                    // is appended in order.
                    var imgs = Service.HouseService.DownHouseTradeImg(acc, downImgPaths.ToArray());
                    if (null != imgs)
                    {
                        ret.AddRange(imgs);
                    }
                }

                return ret;
            }
            // Reached only for a null or empty imgPaths.
            return null;
        }

        /// <summary>
        /// 保存图片
        /// </summary>
        public static void SaveImgs(string[] imgPaths, List<byte[]> imgs)
        {
            // Writes imgs[n] to imgPaths[n]; a null or empty imgPaths does nothing.
            if (null != imgPaths && imgPaths.Length > 0)
            {
                // Index into imgs, kept in step with the foreach position over imgPaths.
                int i = 0;
                foreach (var item in imgPaths)
                {
                    try
                    {
                        // A null or zero-length entry is skipped and no file is created for it. If
                        // imgs is shorter than imgPaths or is null, the exception raised here is
                        // caught below and the next path is tried.
                        if (null != imgs[i] && imgs[i].Length > 0)
                        {
                            string imgPath = item;
                            // CreateDirectory creates every missing folder on the way, so deep
                            // target paths work on a fresh install.
                            var dir = Path.GetDirectoryName(imgPath);
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }

                            // FileMode.CreateNew throws if the file already exists, so an existing
                            // image is left untouched; the error is logged below.
                            using (
                                FileStream fs = new FileStream(imgPath, FileMode.CreateNew, FileAccess.Write,
                                    FileShare.Write))
                            {
                                fs.Write(imgs[i], 0, imgs[i].Length);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Each path fails on its own: a failure on one file is logged and the loop
                        // moves on to the next.
                        Functions.WriteErrorLog(ex.ToString());
                    }
                    finally
                    {
                        // Incremented in finally so the index still advances after a skipped or
                        // failed item, keeping imgs[i] paired with the current path.
                        i ++;
                    }
                }
            }
        }

        /// <summary>
        /// 更新房源图库
        /// </summary>
        public static bool DownHouseTradeImgs(Account acc)
        {
            // Unlike the Info2 methods, this version has no top-id filter and also writes the
            // image bytes that come with each record.
            bool ret = false;
            int currPage = 1;
            long totalPage = 1L;

            var maxUpdateTime = "1900-01-01 00:00:00";

            // The high-water mark is the newest CreateTime across all of this customer's local
            // trade images.
            string strSql2 =
                "select Max(CreateTime) from T_BZ_HouseTradeImages where  CustId=" + Customer.CustId;

            var maxUpdateTimeTable = DbHelperOleDb.GetDataTable(strSql2);
            if (null != maxUpdateTimeTable && maxUpdateTimeTable.Rows.Count > 0)
            {
                var maxTimeStr = maxUpdateTimeTable.Rows[0][0].ToString();
                if (!string.IsNullOrEmpty(maxTimeStr))
                {
                    maxUpdateTime = maxTimeStr;
                }
            }

            // The only condition sent: CreateTime strictly after the local maximum.
            var searchCon = new SearchCondition();

            searchCon.Operator = ConditionOperatorType.Greater;
            searchCon.PropertyField = "CreateTime";
            searchCon.PropertyValue = maxUpdateTime;

            try
            {
                SearchResult<ServerModel.HouseTradeImages> houseTable = null;

                while (totalPage-- > 0)
                {
                    // Each item carries the record metadata in HouseTradeImgs and the file bytes
                    // in Imgs.
                    houseTable = Service.HouseService.SelectHouseTradeImages(acc, currPage,
                        new[] { searchCon });
                    if (houseTable.OperResult == OperResultEnum.Success)
                    {
                        if (currPage == 1)
                        {
                            // The page count here uses _downImgDataNum, not _downDataNum, so it
                            // matches the server only if this image query pages by that number.
                            totalPage = houseTable.TotalRecordCount%_downImgDataNum == 0
                                ? houseTable.TotalRecordCount/_downImgDataNum
                                : houseTable.TotalRecordCount/_downImgDataNum + 1;
                            if (totalPage == 1)
                                totalPage = 0;
                            else
                                totalPage--;
                        }

                        int i = 0;
                        foreach (ServerModel.HouseTradeImages item in houseTable.Items)
                        {
                            // Items without metadata are skipped entirely; their bytes are not
                            // written either.
                            if (null != item.HouseTradeImgs)
                            {
                                var table = new ClientModel.T_BZ_HouseTradeImages();
                                table.CatalogId = (int) item.HouseTradeImgs.CatalogId;
                                table.CreateTime = item.HouseTradeImgs.CreateTime;
                                table.CustId = item.HouseTradeImgs.CustId;
                                table.FileName = item.HouseTradeImgs.FileName;
                                table.IP = item.HouseTradeImgs.IP;
                                table.Path = item.HouseTradeImgs.Path;
                                table.RecordStatus = (long) item.HouseTradeImgs.RecordStatus;
                                table.Size = item.HouseTradeImgs.Size;
                                table.Title = item.HouseTradeImgs.Title;
                                table.TraId = item.HouseTradeImgs.TraId;
                                table.TraImgId = item.HouseTradeImgs.TraImgId;

                                var dal = new ClientDAL.T_BZ_HouseTradeImages();
                                // The row is replaced before the file is written, so a file write
                                // failure leaves the row updated but the file missing or stale.
                                dal.Delete(Convert.ToInt32(table.TraImgId));
                                dal.Add(table);

                                string targetImg;
                                // Bytes are written only when present and when TryGetImgTarget
                                // places Path plus FileName inside the startup directory;
                                // otherwise only the database row is stored.
                                if (null != item.Imgs && item.Imgs.Length > 0 &&
                                    TryGetImgTarget(item.HouseTradeImgs.Path, item.HouseTradeImgs.FileName, out targetImg))
                                {
                                    var dir = Path.GetDirectoryName(targetImg);
                                    if (!Directory.Exists(dir))
                                    {
                                        Directory.CreateDirectory(dir);
                                    }

                                    // FileMode.Create overwrites an existing file, so a record
                                    // downloaded again replaces its image.
                                    using (FileStream fs = new FileStream(targetImg, FileMode.Create, FileAccess.ReadWrite)
                                        )
                                    {
                                        using (BinaryWriter bw = new BinaryWriter(fs))
                                        {
                                            // BinaryWriter.Write(byte[]) writes the raw bytes with
                                            // no length prefix; disposing the writer also closes
                                            // the FileStream.
                                            bw.Write(item.Imgs);
                                            bw.Flush();
                                        }
                                    }
                                }
                                i ++;
                            }
                        }

                        currPage++;
                        ret = true;
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return ret;
            }
        }

        /// <summary>
        /// 更新房源图库
        /// </summary>
        public static bool DownHouseLeaseImgs(Account acc)
        {
            bool ret = false;
            int currPage = 1;
            long totalPage = 1L;

            var maxUpdateTime = "1900-01-01 00:00:00";

            // The high-water mark is the newest CreateTime across all of this customer's local
            // lease images.
            string strSql2 =
                "select Max(CreateTime) from T_BZ_HouseLeaseImages where CustId=" + Customer.CustId;

            var maxUpdateTimeTable = DbHelperOleDb.GetDataTable(strSql2);
            if (null != maxUpdateTimeTable && maxUpdateTimeTable.Rows.Count > 0)
            {
                var maxTimeStr = maxUpdateTimeTable.Rows[0][0].ToString();
                if (!string.IsNullOrEmpty(maxTimeStr))
                {
                    maxUpdateTime = maxTimeStr;
                }
            }

            var searchCon = new SearchCondition();

            searchCon.Operator = ConditionOperatorType.Greater;
            searchCon.PropertyField = "CreateTime";
            searchCon.PropertyValue = maxUpdateTime;

            try
            {
                // Same flow as DownHouseTradeImgs, using the lease image query and lease tables.
                SearchResult<ServerModel.HouseLeaseImages> houseTable = null;

                while (totalPage-- > 0)
                {
                    houseTable = Service.HouseService.SelectHouseLeaseImages(acc, currPage,
                        new[] { searchCon });
                    if (houseTable.OperResult == OperResultEnum.Success)
                    {
                        if (currPage == 1)
                        {
                            // Page count from _downImgDataNum with ceiling division, minus the
                            // page just fetched.
                            totalPage = houseTable.TotalRecordCount%_downImgDataNum == 0
                                ? houseTable.TotalRecordCount/_downImgDataNum
                                : houseTable.TotalRecordCount/_downImgDataNum + 1;
                            if (totalPage == 1)
                                totalPage = 0;
                            else
                                totalPage--;
                        }

                        int i = 0;
                        foreach (ServerModel.HouseLeaseImages item in houseTable.Items)
                        {
                            // Items without HouseLeaseImgs metadata are skipped along with their
                            // bytes.
                            if (null != item.HouseLeaseImgs)
                            {
                                var table = new ClientModel.T_BZ_HouseLeaseImages();
                                table.CatalogId = (int) item.HouseLeaseImgs.CatalogId;
                                table.CreateTime = item.HouseLeaseImgs.CreateTime;
                                table.CustId = item.HouseLeaseImgs.CustId;
                                table.FileName = item.HouseLeaseImgs.FileName;
                                table.IP = item.HouseLeaseImgs.IP;
                                table.Path = item.HouseLeaseImgs.Path;
                                table.RecordStatus = (long) item.HouseLeaseImgs.RecordStatus;
                                table.Size = item.HouseLeaseImgs.Size;
                                table.Title = item.HouseLeaseImgs.Title;
                                table.LeaId = item.HouseLeaseImgs.LeaId;
                                table.LeaImgId = item.HouseLeaseImgs.LeaImgId;

                                var dal = new ClientDAL.T_BZ_HouseLeaseImages();
                                // Replaces any local row with the same LeaImgId before adding the
                                // downloaded one.
                                dal.Delete(Convert.ToInt32(table.LeaImgId));
                                dal.Add(table);

                                string targetImg;
                                // File output only happens when bytes were sent and the resolved
                                // path stays under the startup directory.
                                if (null != item.Imgs && item.Imgs.Length > 0 &&
                                    TryGetImgTarget(item.HouseLeaseImgs.Path, item.HouseLeaseImgs.FileName, out targetImg))
                                {
                                    var dir = Path.GetDirectoryName(targetImg);
                                    if (!Directory.Exists(dir))
                                    {
                                        Directory.CreateDirectory(dir);
                                    }

                                    // Overwrites an existing file at the target path with the
                                    // downloaded bytes.
                                    using (FileStream fs = new FileStream(targetImg, FileMode.Create, FileAccess.ReadWrite)
                                        )
                                    {
                                        using (BinaryWriter bw = new BinaryWriter(fs))
                                        {
                                            bw.Write(item.Imgs);
                                            bw.Flush();
                                        }
                                    }
                                }
                                i ++;
                            }
                        }

                        currPage++;
                        ret = true;
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return ret;
            }
        }

        /// <summary>
        /// 更新房源图库
        /// </summary>
        public static bool DownHouseTradeImg(Account acc, long traId)
        {
            bool ret = false;
            int currPage = 1;
            long totalPage = 1L;

            // For a single trade the mark is the largest local TraImgId, not a timestamp; 0 means
            // nothing is stored yet, so every id above 0 is requested.
            long traImgId = 0L;
            // Scoped to one TraId and to the current customer.
            string strSql2 = "select Max(TraImgId) from T_BZ_HouseTradeImages where TraId=" + traId +
                             "  and CustId=" + Customer.CustId;
            var maxUpdateTimeTable = DbHelperOleDb.GetDataTable(strSql2);
            if (null != maxUpdateTimeTable && maxUpdateTimeTable.Rows.Count > 0)
            {
                // Max over no rows returns DBNull, and Convert.ToInt64 would throw on it, so the
                // value is converted only when it is present.
                if (maxUpdateTimeTable.Rows[0][0] != DBNull.Value)
                {
                    traImgId = Convert.ToInt64(maxUpdateTimeTable.Rows[0][0]);
                }
            }

            // Requests only image ids above the local maximum: with ids up to 57 stored, the
            // server is asked for TraImgId > 57.
            var searchCon = new SearchCondition();
            searchCon.Operator = ConditionOperatorType.Greater;
            searchCon.PropertyField = "TraImgId";
            searchCon.PropertyValue = traImgId.ToString();

            // The second condition limits results to the requested trade; both conditions are sent
            // together on every page.
            var searchSidCon = new SearchCondition();
            searchSidCon.Operator = ConditionOperatorType.Equal;
            searchSidCon.PropertyField = "TraId";
            searchSidCon.PropertyValue = traId.ToString();

            try
            {
                SearchResult<ServerModel.HouseTradeImages> houseTable = null;

                while (totalPage-- > 0)
                {
                    houseTable = Service.HouseService.SelectHouseTradeImages(acc, currPage,
                        new[] { searchCon, searchSidCon });
                    if (houseTable.OperResult == OperResultEnum.Success)
                    {
                        if (currPage == 1)
                        {
                            // Pages are counted with _downDataNum here, unlike the bulk image
                            // method above.
                            totalPage = houseTable.TotalRecordCount%_downDataNum == 0
                                ? houseTable.TotalRecordCount/_downDataNum
                                : houseTable.TotalRecordCount/_downDataNum + 1;
                            if (totalPage == 1)
                                totalPage = 0;
                            else
                                totalPage--;
                        }

                        int i = 0;
                        foreach (ServerModel.HouseTradeImages item in houseTable.Items)
                        {
                            var table = new ClientModel.T_BZ_HouseTradeImages();
                            // Catalog values are mapped by enum name: Blueprint and MultiMedia map
                            // to their client counterparts, and any other server value becomes
                            // Pic.
                            if (item.HouseTradeImgs.CatalogId == ServerModel.ImgCatalog.Blueprint)
                            {
                                table.CatalogId = (int) ClientModel.ImgCatalog.Blueprint;
                            }
                            else if (item.HouseTradeImgs.CatalogId == ServerModel.ImgCatalog.MultiMedia)
                            {
                                table.CatalogId = (int) ClientModel.ImgCatalog.MultiMedia;
                            }
                            else
                            {
                                table.CatalogId = (int) ClientModel.ImgCatalog.Pic;
                            }
                            table.CreateTime = item.HouseTradeImgs.CreateTime;
                            table.CustId = item.HouseTradeImgs.CustId;
                            table.FileName = item.HouseTradeImgs.FileName;
                            table.IP = item.HouseTradeImgs.IP;
                            table.Path = item.HouseTradeImgs.Path;
                            table.Size = item.HouseTradeImgs.Size;
                            table.Title = item.HouseTradeImgs.Title;
                            table.TraId = item.HouseTradeImgs.TraId;
                            table.TraImgId = item.HouseTradeImgs.TraImgId;
                            // Status is mapped by name: Normal stays Normal, and every other
                            // server status is stored as Cover.
                            if (item.HouseTradeImgs.RecordStatus == ServerModel.HouseImgStatus.Normal)
                            {
                                table.RecordStatus = (long) ClientModel.HouseImgStatus.Normal;
                            }
                            else
                            {
                                table.RecordStatus = (long) ClientModel.HouseImgStatus.Cover;
                            }

                            var dal = new ClientDAL.T_BZ_HouseTradeImages();
                            // No delete precedes this Add; only ids above the local maximum are
                            // requested, so each downloaded row carries an id not yet stored for
                            // this trade.
                            dal.Add(table);

                            string targetImg;
                            // Writes the bytes only when present and when the resolved target lies
                            // inside the startup directory; FileMode.Create replaces any file
                            // already there.
                            if (null != item.Imgs && item.Imgs.Length > 0 &&
                                TryGetImgTarget(item.HouseTradeImgs.Path, item.HouseTradeImgs.FileName, out targetImg))
                            {
                                var dir = Path.GetDirectoryName(targetImg);
                                if(!Directory.Exists(dir))
                                {
                                    Directory.CreateDirectory(dir);
                                }
                                using (FileStream fs = new FileStream(targetImg, FileMode.Create, FileAccess.ReadWrite)
                                    )
                                {
                                    using (BinaryWriter bw = new BinaryWriter(fs))
                                    {
                                        bw.Write(item.Imgs);
                                        bw.Flush();
                                    }
                                }
                            }
                            i ++;
                        }

                        currPage++;
                        ret = true;
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return ret;
            }
        }


        /// <summary>
        /// 更新房源图库
        /// </summary>
        public static bool DownHouseLeaseImg(Account acc, long leaId)
        {
            bool ret = false;
            int currPage = 1;
            long totalPage = 1L;

            // Largest local LeaImgId for this lease and customer; it stays 0 when none are stored,
            // so every id above 0 is requested.
            long leaImgId = 0L;
            string strSql2 = "select Max(LeaImgId) from T_BZ_HouseLeaseImages where LeaId=" + leaId +
                             " and   CustId=" + Customer.CustId;
            var maxUpdateTimeTable = DbHelperOleDb.GetDataTable(strSql2);
            if (null != maxUpdateTimeTable && maxUpdateTimeTable.Rows.Count > 0)
            {
                // Max over no rows yields DBNull, which is skipped to keep the 0 default.
                if (maxUpdateTimeTable.Rows[0][0] != DBNull.Value)
                {
                    leaImgId = Convert.ToInt64(maxUpdateTimeTable.Rows[0][0]);
                }
            }
            var searchCon = new SearchCondition();
            searchCon.Operator = ConditionOperatorType.Greater;
            searchCon.PropertyField = "LeaImgId";
            searchCon.PropertyValue = leaImgId.ToString();

            // The Equal condition on LeaId, sent together with the id condition, keeps results to
            // the requested lease.
            var searchSidCon = new SearchCondition();
            searchSidCon.Operator = ConditionOperatorType.Equal;
            searchSidCon.PropertyField = "LeaId";
            searchSidCon.PropertyValue = leaId.ToString();

            try
            {
                SearchResult<ServerModel.HouseLeaseImages> houseTable = null;

                while (totalPage-- > 0)
                {
                    houseTable = Service.HouseService.SelectHouseLeaseImages(acc, currPage,
                        new[] { searchCon, searchSidCon });
                    if (houseTable.OperResult == OperResultEnum.Success)
                    {
                        if (currPage == 1)
                        {
                            totalPage = houseTable.TotalRecordCount%_downDataNum == 0
                                ? houseTable.TotalRecordCount/_downDataNum
                                : houseTable.TotalRecordCount/_downDataNum + 1;
                            if (totalPage == 1)
                                totalPage = 0;
                            else
                                totalPage--;
                        }

                        int i = 0;
                        foreach (ServerModel.HouseLeaseImages item in houseTable.Items)
                        {
                            var table = new ClientModel.T_BZ_HouseLeaseImages();
                            // Blueprint and MultiMedia map by name, and any other catalog becomes
                            // Pic, matching the trade version.
                            if (item.HouseLeaseImgs.CatalogId == ServerModel.ImgCatalog.Blueprint)
                            {
                                table.CatalogId = (int)ClientModel.ImgCatalog.Blueprint;
                            }
                            else if (item.HouseLeaseImgs.CatalogId == ServerModel.ImgCatalog.MultiMedia)
                            {
                                table.CatalogId = (int)ClientModel.ImgCatalog.MultiMedia;
                            }
                            else
                            {
                                table.CatalogId = (int)ClientModel.ImgCatalog.Pic;
                            }
                            table.CreateTime = item.HouseLeaseImgs.CreateTime;
                            table.CustId = item.HouseLeaseImgs.CustId;
                            table.FileName = item.HouseLeaseImgs.FileName;
                            table.IP = item.HouseLeaseImgs.IP;
                            table.Path = item.HouseLeaseImgs.Path;
                            table.Size = item.HouseLeaseImgs.Size;
                            table.Title = item.HouseLeaseImgs.Title;
                            table.LeaId = item.HouseLeaseImgs.LeaId;
                            table.LeaImgId = item.HouseLeaseImgs.LeaImgId;
                            // Normal maps to Normal, and any other server status is stored as
                            // Cover.
                            if (item.HouseLeaseImgs.RecordStatus == ServerModel.HouseImgStatus.Normal)
                            {
                                table.RecordStatus = (long) ClientModel.HouseImgStatus.Normal;
                            }
                            else
                            {
                                table.RecordStatus = (long) ClientModel.HouseImgStatus.Cover;
                            }

                            var dal = new ClientDAL.T_BZ_HouseLeaseImages();
                            // Unlike the trade version, this one deletes the row with the same
                            // LeaImgId first, so a record that is already stored is replaced
                            // rather than duplicated.
                            dal.Delete(item.HouseLeaseImgs.LeaImgId);
                            dal.Add(table);

                            string targetImg;
                            // The file is written only if bytes arrived and the target path
                            // resolves inside the startup directory.
                            if (null != item.Imgs && item.Imgs.Length > 0 &&
                                TryGetImgTarget(item.HouseLeaseImgs.Path, item.HouseLeaseImgs.FileName, out targetImg))
                            {
                                var dir = Path.GetDirectoryName(targetImg);
                                if (!Directory.Exists(dir))
                                {
                                    Directory.CreateDirectory(dir);
                                }

                                using (FileStream fs = new FileStream(targetImg, FileMode.Create, FileAccess.ReadWrite)
                                    )
                                {
                                    using (BinaryWriter bw = new BinaryWriter(fs))
                                    {
                                        bw.Write(item.Imgs);
                                        bw.Flush();
                                    }
                                }
                            }
                            i ++;
                        }

                        currPage++;
                        ret = true;
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog(ex.ToString());
                return ret;
            }
        }

        /// <summary>
        /// 更新图片发布的记录
        /// </summary>
        public static bool DownHouseTradeImgPublish(Account acc)
        {
            bool ret = false;
            var maxUpdateTime = "1900-01-01 00:00:00";

            // The try block also covers the local Max query, so database errors here are logged
            // and return false instead of propagating.
            try
            {
                // Publish records are synced for trades outside the top-trade list: both the local
                // Max and the server query use NOT IN, the reverse of the image Info2 methods.
                var topTraIdList = getTopTradeIds();
                string strSql2 = string.Empty;
                if (!string.IsNullOrEmpty(topTraIdList))
                {
                    // The high-water mark is the latest PubTime among this customer's local
                    // publish rows for trades not in the list.
                    strSql2 =
                        "select Max(PubTime) from T_BZ_HouseTradeImgPublish where CustId=" + CustId +
                        " and TraId not in (" + topTraIdList + ")";
                }
                else
                {
                    strSql2 =
                        "select Max(PubTime) from T_BZ_HouseTradeImgPublish where CustId=" + CustId;
                }

                var maxUpdateTimeTable = DbHelperOleDb.GetDataTable(strSql2);
                if (null != maxUpdateTimeTable && maxUpdateTimeTable.Rows.Count > 0)
                {
                    var maxTimeStr = maxUpdateTimeTable.Rows[0][0].ToString();
                    if (!string.IsNullOrEmpty(maxTimeStr))
                    {
                        maxUpdateTime = maxTimeStr;
                    }
                }

                int currPage = 1;
                long totalPage = 1L;

                var searchCon = new List<SearchCondition>();

                // PubTime strictly after the local maximum, or after the 1900 default when there
                // are no rows.
                var timeSearchCon = new SearchCondition();
                timeSearchCon.Operator = ConditionOperatorType.Greater;
                timeSearchCon.PropertyField = "PubTime";
                timeSearchCon.PropertyValue = maxUpdateTime;
                searchCon.Add(timeSearchCon);

                if (!string.IsNullOrEmpty(topTraIdList))
                {
                    // Sent only when a top-trade list exists, mirroring the NOT IN clause of the
                    // local query.
                    var traNotInSearch = new SearchCondition();
                    traNotInSearch.Operator = ConditionOperatorType.NotIn;
                    traNotInSearch.PropertyField = "TraId";
                    traNotInSearch.PropertyValue = topTraIdList;

                    searchCon.Add(traNotInSearch);
                }

                SearchResult<ServerModel.T_BZ_HouseTradeImgPublish> houseTable = null;

                while (totalPage-- > 0)
                {
                    // Paged the same way as the image methods: page 1 sets the count from
                    // TotalRecordCount and _downDataNum.
                    houseTable = Service.HouseService.SelectHouseTradeImgPublish(acc, currPage,
                        searchCon.ToArray());
                    if (houseTable.OperResult == OperResultEnum.Success)
                    {
                        if (currPage == 1)
                        {
                            totalPage = houseTable.TotalRecordCount%_downDataNum == 0
                                ? houseTable.TotalRecordCount/_downDataNum
                                : houseTable.TotalRecordCount/_downDataNum + 1;
                            if (totalPage == 1)
                                totalPage = 0;
                            else
                                totalPage--;
                        }

                        int i = 0;
                        foreach (ServerModel.T_BZ_HouseTradeImgPublish item in houseTable.Items)
                        {
                            // Copies the publish record field by field; there are no enum mappings
                            // here.
                            var table = new ClientModel.T_BZ_HouseTradeImgPublish();

                            table.CustId = item.CustId;
                            table.PubTime = item.PubTime;
                            table.SiteId = item.SiteId;
                            table.TargetImgUrl = item.TargetImgUrl;
                            table.TraId = item.TraId;
                            table.TraImgId = item.TraImgId;
                            table.TraPubImgId = item.TraPubImgId;

                            var dal = new ClientDAL.T_BZ_HouseTradeImgPublish();
                            // Delete by TraPubImgId then Add replaces a publish record that is
                            // already stored; an id that does not fit in an int makes
                            // Convert.ToInt32 throw, which ends the run through the catch.
                            dal.Delete(Convert.ToInt32(table.TraPubImgId));
                            dal.Add(table);
                            i ++;
                        }

                        currPage++;
                        ret = true;
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                // Rows stored before the failure stay; ret is true if any page had already
                // succeeded.
                Functions.WriteErrorLog(ex.ToString());
                return ret;
            }
        }

        /// <summary>
        /// 计算图片在程序目录下的保存路径
        /// </summary>
        private static bool TryGetImgTarget(string path, string fileName, out string targetImg)
        {
            // Absolute form of the startup folder, the root that every image target must stay
            // under.
            var baseDir = Path.GetFullPath(Application.StartupPath);
            // The trailing separator makes the prefix test below match whole folder names:
            // "C:\App\" does not match "C:\AppX\a.jpg", whereas "C:\App" would.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            // GetFullPath resolves ".." segments. With startup "C:\App", path "Img\12" and file
            // "a.jpg", the result is "C:\App\Img\12\a.jpg"; with path "..\Other" it is
            // "C:\Other\a.jpg". A rooted path such as "D:\x" makes Path.Combine discard baseDir.
            targetImg = Path.GetFullPath(Path.Combine(baseDir, Path.Combine(path, fileName)));
            // True only when the resolved file is under the startup folder, compared without case;
            // the "..\Other" and "D:\x" examples above both return false, and callers then skip
            // writing the file.
            return targetImg.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
    }
}
