/*
 * Keeps a local OleDb copy of house lease and house trade listings, their images and their
 * per-site publish records in step with a remote house service. Most write methods call
 * Service.HouseService first, then walk the returned RowResult list by position and mirror only
 * the Success rows into local tables, through ClientDAL classes or raw SQL, so the i-th result has
 * to match the i-th input. Publish and log methods first stamp each entry with the customer's
 * account on the target site, read from T_BZ_CustomerSite. When a write method hits an exception,
 * it logs it and replaces the result items with a single Error row. Read and sync methods resolve
 * the service address lazily when HouseService is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PubFunction;
using System.Data;
using IServerService;
using ClientModel;
using ClientDAL;
using ServerModel;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;



namespace ClientService
{
    /// <summary>
    /// Holds only static methods and no fields. All state it works with lives in the remote
    /// service, the local database, the image files under Application.StartupPath, and the shared
    /// BasePubs customer, whose CustId several methods use in place of a parameter.
    /// </summary>
    public  class HouseManager
    {
        #region 房屋租赁记录
        /// <summary>
        /// Inserts lease records on the server. For each row the server reports as Success, it adds
        /// a local T_BZ_HouseLease row keyed by the server-assigned id and raises the building's
        /// UsedNum by one. The OperatorResult returned is the server's own, passed through
        /// unchanged unless an exception occurs.
        /// </summary>
        public static OperatorResult<long> HouseLeaseAdd(Account acc, ServerModel.T_BZ_HouseLease[] sbh)
        {
            // This fresh result is only returned if the server call itself throws before the
            // assignment below, in which case the catch fills it with one Error row.
            OperatorResult<long> _OperatorResult = new OperatorResult<long>();
            try
            {
                // The server call comes first so the local row can use the id the server
                // generated. If the call throws, nothing is written locally.
                _OperatorResult = ClientService.Service.HouseService.InsertHouseLease(acc, sbh);
                foreach (RowResult<long> rr in _OperatorResult.Items)
                {
                    // Rows the server did not accept are left out of the local table, but they
                    // stay in the returned result so the caller can see their messages.
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // The local model takes its listing fields from sbh[0] and its key from
                        // rr.Obj, the id the server returned for this result row.
                        ClientModel.T_BZ_HouseLease m = new ClientModel.T_BZ_HouseLease();
                        m.Area = sbh[0].Area;
                        m.Bail = sbh[0].Bail;
                        m.BirthYear = sbh[0].BirthYear;
                        m.BuildingId = sbh[0].BuildingId;
                        m.BuildingName = sbh[0].BuildingName;
                        m.Cookroom = sbh[0].Cookroom;
                        m.CreateTime = sbh[0].CreateTime;
                        m.CustId = sbh[0].CustId;
                        m.Deck = sbh[0].Deck;
                        m.Direction = sbh[0].Direction;
                        m.Floor = sbh[0].Floor;
                        m.FloorCount = sbh[0].FloorCount;
                        m.HollCount = sbh[0].HollCount;
                        m.HouKind = sbh[0].HouKind;
                        m.HouseCommend = sbh[0].HouseCommend;
                        m.HouseFixings = sbh[0].HouseFixings;
                        m.LeaNo = sbh[0].LeaNo;
                        m.HouseFeatures = sbh[0].HouseFeatures;
                        // The local column stores LastModify as text in a year-month-day, 24-hour
                        // form with milliseconds. CreateTime is assigned directly without
                        // formatting.
                        m.LastModify = sbh[0].LastModify.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // The server-assigned id becomes the local primary key, so the local and
                        // remote copies of the lease share one LeaId.
                        m.LeaId = rr.Obj;
                        m.LeasePayway = sbh[0].LeasePayway;
                        m.LeaseWay = sbh[0].LeaseWay;
                        m.LooCount = sbh[0].LooCount;
                        m.Price = sbh[0].Price;
                        m.RecordStatus = sbh[0].RecordStatus;
                        m.Remark = sbh[0].Remark;
                        m.RoomCount = sbh[0].RoomCount;
                        m.Terrace = sbh[0].Terrace;
                        m.UnitId = sbh[0].UnitId;

                        // The cooperation fields are copied like the rest; they are listed apart
                        // but follow the same rule as the fields above.
                        m.CooperationContent = sbh[0].CooperationContent;
                        m.CooperationType = sbh[0].CooperationType;

                        ClientDAL.T_BZ_HouseLease Da = new ClientDAL.T_BZ_HouseLease();
                        // The local insert has no try of its own. If it fails, the outer catch
                        // replaces the whole result with one Error row, even though the server
                        // insert has already succeeded.
                        Da.Add(m);
                        try
                        {
                            // UsedNum goes up by one for each successful insert whose row carries
                            // this BuildingId. A failure here is swallowed by the empty catch, so
                            // the local lease row stays and the result still reports Success.
                            DbHelperOleDb.ExecuteSql("update T_BZ_Building set UsedNum=UsedNum+1 where BuildingId=" + m.BuildingId);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception e)
            {
                // The log gets the full exception text. The items are replaced by one Error row
                // with Obj 0 and the exception message, so callers lose any per-row results
                // already received from the server.
                Functions.WriteErrorLog(e.ToString());
                RowResult<long> rr = new RowResult<long>();
                rr.Obj = 0;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<long>> rrs = new List<RowResult<long>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 房屋买卖记录
        /// <summary>
        /// Trade counterpart of HouseLeaseAdd. It follows the same order (server insert, then a
        /// local row per Success row), stores the server id as TraId, and applies the same UsedNum
        /// increment on the building.
        /// </summary>
        public static OperatorResult<long> HouseTradeAdd(Account acc, ServerModel.T_BZ_HouseTrade[] sbh)
        {
            OperatorResult<long> _OperatorResult = new OperatorResult<long>();
            try
            {
                // The returned value is the server's result object itself. Its Items list is what
                // gets walked, and what the caller receives, on success.
                _OperatorResult = ClientService.Service.HouseService.InsertHouseTrade(acc, sbh);
                foreach (RowResult<long> rr in _OperatorResult.Items)
                {
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // As in the lease version, the listing fields come from sbh[0] and only
                        // the key comes from the current result row.
                        ClientModel.T_BZ_HouseTrade m = new ClientModel.T_BZ_HouseTrade();
                        m.Area = sbh[0].Area;
                        m.BirthYear = sbh[0].BirthYear;
                        m.BuildingId = sbh[0].BuildingId;
                        m.BuildingName = sbh[0].BuildingName;
                        m.Cookroom = sbh[0].Cookroom;
                        m.CreateTime = sbh[0].CreateTime;
                        m.CustId = sbh[0].CustId;
                        m.Deck = sbh[0].Deck;
                        m.Direction = sbh[0].Direction;
                        m.Floor = sbh[0].Floor;
                        m.FloorCount = sbh[0].FloorCount;
                        m.HollCount = sbh[0].HollCount;
                        m.HouKind = sbh[0].HouKind;
                        m.HouseCommend = sbh[0].HouseCommend;
                        // TraId takes the server-generated id, so later updates and deletes by id
                        // reach the same row in both stores.
                        m.TraId = rr.Obj;
                        // Same text format for LastModify as the lease tables use, with
                        // milliseconds, so the two kinds of listing sort the same way locally.
                        m.LastModify = sbh[0].LastModify.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        m.LooCount = sbh[0].LooCount;
                        m.Price = sbh[0].Price;
                        m.RecordStatus = sbh[0].RecordStatus;
                        m.Remark = sbh[0].Remark;
                        m.RoomCount = sbh[0].RoomCount;
                        m.Terrace = sbh[0].Terrace;
                        m.TraNo = sbh[0].TraNo;
                        m.HouseFeatures = sbh[0].HouseFeatures;
                        m.HouseFixings = sbh[0].HouseFixings;
                        m.CooperationContent = sbh[0].CooperationContent;
                        m.CooperationType = sbh[0].CooperationType;
                        ClientDAL.T_BZ_HouseTrade Da = new ClientDAL.T_BZ_HouseTrade();
                        Da.Add(m);
                        try
                        {
                            // A failed increment is ignored by the empty catch. The trade row
                            // added just above is kept either way.
                            DbHelperOleDb.ExecuteSql("update T_BZ_Building set UsedNum=UsedNum+1 where BuildingId=" + m.BuildingId);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception e)
            {
                // Same failure shape as the other write methods: one Error row with Obj 0 and the
                // exception message, after the full text is logged.
                Functions.WriteErrorLog(e.ToString());
                RowResult<long> rr = new RowResult<long>();
                rr.Obj = 0;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<long>> rrs = new List<RowResult<long>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 修改房屋租赁记录
        /// <summary>
        /// Updates lease records and their image sets on the server in one call. For each parent
        /// that succeeds, it updates the local lease row and then applies the image changes: it
        /// retires images the server marks with id 0, and adds the rest locally with their files
        /// written under the startup folder.
        /// </summary>
        public static OperatorResult<bool> HouseLeaseUpdate(Account acc, ServerModel.T_BZ_HouseLease[] sbh, Ar_HouseLeaseImags[] img)
        {
            // The result list is rebuilt below from the server's parent results, so the caller
            // sees one bool row per server parent result.
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {

                // UpdateHouseLease2 returns two parallel lists. ParentOperResults[i] belongs to
                // the i-th lease update, and ChildOperItems[i] to img[i], whose Items[j] lines up
                // with img[i].ArrayOfHouseLeaseImgs[j]. Both index pairs have to stay in step with
                // the inputs.
                MpxOperResult<bool, long> mrs = ClientService.Service.HouseService.UpdateHouseLease2(acc, sbh, img);
                // Items starts empty here so that every parent result, successful or not, is
                // appended in order at the end of each iteration.
                _OperatorResult.Items = new List<RowResult<bool>>();
                // The loop is driven by the server's parent count, not by sbh or img length. The
                // server is expected to return exactly one parent result per lease sent.
                for (int i = 0; i < mrs.ParentOperResults.Count; i++)
                {
                    if (mrs.ParentOperResults[i].OperResult == OperResultEnum.Success)
                    {
                        // For an update the key is not regenerated: LeaId comes from the input
                        // sbh[0] so the existing local row is matched and overwritten.
                        ClientModel.T_BZ_HouseLease m = new ClientModel.T_BZ_HouseLease();
                        m.Area = sbh[0].Area;
                        m.Bail = sbh[0].Bail;
                        m.BirthYear = sbh[0].BirthYear;
                        m.BuildingId = sbh[0].BuildingId;
                        m.BuildingName = sbh[0].BuildingName;
                        m.Cookroom = sbh[0].Cookroom;
                        m.CreateTime = sbh[0].CreateTime;
                        m.CustId = sbh[0].CustId;
                        m.Deck = sbh[0].Deck;
                        m.Direction = sbh[0].Direction;
                        m.Floor = sbh[0].Floor;
                        m.FloorCount = sbh[0].FloorCount;
                        m.HollCount = sbh[0].HollCount;
                        m.HouKind = sbh[0].HouKind;
                        m.HouseCommend = sbh[0].HouseCommend;
                        m.HouseFixings = sbh[0].HouseFixings;
                        m.HouseFeatures = sbh[0].HouseFeatures;
                        m.LeaNo = sbh[0].LeaNo;
                        // LastModify is stored as formatted text here too, matching the format
                        // used by HouseLeaseAdd.
                        m.LastModify = sbh[0].LastModify.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        m.LeaId = sbh[0].LeaId;
                        m.LeasePayway = sbh[0].LeasePayway;
                        m.LeaseWay = sbh[0].LeaseWay;
                        m.LooCount = sbh[0].LooCount;
                        m.Price = sbh[0].Price;
                        m.RecordStatus = sbh[0].RecordStatus;
                        m.Remark = sbh[0].Remark;
                        m.RoomCount = sbh[0].RoomCount;
                        m.Terrace = sbh[0].Terrace;
                        m.UnitId = sbh[0].UnitId;
                        m.CooperationContent = sbh[0].CooperationContent;
                        m.CooperationType = sbh[0].CooperationType;
                        ClientDAL.T_BZ_HouseLease Da = new ClientDAL.T_BZ_HouseLease();
                        // Da.Update runs before the image loop. If the image handling throws
                        // later, the lease row is already updated locally while the caller
                        // receives a single Error row.
                        Da.Update(m);
                        #region 更新图片状态
                        // A null Items list means the server reported no image changes for this
                        // parent, and the image step is skipped.
                        if (mrs.ChildOperItems[i].Items != null)
                        {
                            for (int j = 0; j < mrs.ChildOperItems[i].Items.Count; j++)
                            {
                                // A child Obj of 0 marks an image to retire. The existing local
                                // image row, found by the LeaImgId sent in, is soft-deleted by
                                // setting RecordStatus to 0, and its file is left on disk. Any
                                // other Obj is the id the server assigned to a newly added image.
                                if (mrs.ChildOperItems[i].Items[j].Obj == 0)
                                {
                                    string sql = "update T_BZ_HouseLeaseImages set RecordStatus=0 where  LeaImgId=" + img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.LeaImgId;
                                    DbHelperOleDb.ExecuteSql(sql);
                                }
                                else
                                {
                                    //附加图片表记录
                                    ClientModel.T_BZ_HouseLeaseImages timg = new ClientModel.T_BZ_HouseLeaseImages();
                                    timg.CreateTime = img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.CreateTime;
                                    timg.CustId = img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.CustId;
                                    timg.FileName = img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.FileName;
                                    timg.IP = img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.IP;
                                    timg.LeaId = img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.LeaId;
                                    // The local image key comes from the server result, not from
                                    // the input image, so both stores share one image id.
                                    timg.LeaImgId = mrs.ChildOperItems[i].Items[j].Obj;
                                    timg.Path = img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.Path;
                                    timg.Size = img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.Size;
                                    timg.Title = img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.Title;
                                    timg.DefImg = img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.DefImg;
                                    // The ImgCatalog value is stored locally as a number:
                                    // House_Outside becomes 2, House_Room becomes 1, and any other
                                    // category becomes 0. The image-add methods use the same
                                    // mapping, and the two must stay consistent.
                                    if (img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.CatalogId == ImgCatalog.House_Outside)
                                    {
                                        timg.CatalogId = 2;
                                    }
                                    else if (img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.CatalogId == ImgCatalog.House_Room)
                                    {
                                        timg.CatalogId = 1;
                                    }
                                    else
                                    {
                                        timg.CatalogId = 0;
                                    }
                                    ClientDAL.T_BZ_HouseLeaseImages ImgDA = new ClientDAL.T_BZ_HouseLeaseImages();
                                    // This assignment replaces the CustId copied from the image a
                                    // few lines up, so the stored row belongs to the customer
                                    // currently held in BasePubs.
                                    timg.CustId = BasePubs.Customer.CustId;
                                    // RecordStatus 1 marks the image as active. The publish-title
                                    // queries further down leave out rows whose RecordStatus is 0.
                                    timg.RecordStatus = 1;
                                    ImgDA.Add(timg);
                                    //保存到本地
                                    if (img[i].ArrayOfHouseLeaseImgs[j].Imgs.Length > 0)
                                    {
                                        // The file goes to Application.StartupPath combined with
                                        // the image's Path and FileName. For example, Path
                                        // img\lease with FileName a.jpg lands in the img\lease
                                        // folder under the startup folder as a.jpg. An empty Imgs
                                        // array skips the write, but the database row above is
                                        // still added.
                                        string relativePath = Path.Combine(img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.Path, img[i].ArrayOfHouseLeaseImgs[j].HouseLeaseImgs.FileName);
                                        string fullPath = Path.Combine(Application.StartupPath, relativePath);
                                        string dir = Path.GetDirectoryName(fullPath);
                                        // The target folder is created on demand, so a first image
                                        // for a new path does not fail on a missing directory.
                                        if (!Directory.Exists(dir))
                                        {
                                            Directory.CreateDirectory(dir);
                                        }
                                        // The raw bytes are written as received, with no decoding,
                                        // unlike HouseLeaseImgAdd, which re-encodes them to JPEG.
                                        using (FileStream fs = new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                                        {
                                            using (BinaryWriter bw = new BinaryWriter(fs))
                                            {
                                                bw.Write(img[i].ArrayOfHouseLeaseImgs[j].Imgs);
                                                bw.Flush();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    // Each parent result is forwarded unchanged, so the output has exactly one
                    // item per server parent result whether or not the local work ran.
                    _OperatorResult.Items.Add(mrs.ParentOperResults[i]);
                }
            }
            catch (Exception e)
            {
                // On failure the rows already forwarded are thrown away and replaced by a single
                // Error row with Obj false.
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 修改房屋买卖记录
        /// <summary>
        /// Trade counterpart of HouseLeaseUpdate. It updates the trade row, then walks the child
        /// results to retire images whose id is 0 and to add and save new ones.
        /// </summary>
        public static OperatorResult<bool> HouseTradeUpdate(Account acc, ServerModel.T_BZ_HouseTrade[] sbh, Ar_HouseTradeImages[] img)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                // The same pairing rule holds: ChildOperItems[i].Items[j] belongs to
                // img[i].ArrayOfHouseTradeImgs[j], and ParentOperResults[i] to the i-th trade.
                MpxOperResult<bool, long> mrs = ClientService.Service.HouseService.UpdateHouseTrade2(acc, sbh, img);
                _OperatorResult.Items = new List<RowResult<bool>>();
                for (int i = 0; i < mrs.ParentOperResults.Count; i++)
                {
                    if (mrs.ParentOperResults[i].OperResult == OperResultEnum.Success)
                    {
                        ClientModel.T_BZ_HouseTrade m = new ClientModel.T_BZ_HouseTrade();
                        m.Area = sbh[0].Area;
                        m.BirthYear = sbh[0].BirthYear;
                        m.BuildingId = sbh[0].BuildingId;
                        m.BuildingName = sbh[0].BuildingName;
                        m.Cookroom = sbh[0].Cookroom;
                        m.CreateTime = sbh[0].CreateTime;
                        m.CustId = sbh[0].CustId;
                        m.Deck = sbh[0].Deck;
                        m.Direction = sbh[0].Direction;
                        m.Floor = sbh[0].Floor;
                        m.FloorCount = sbh[0].FloorCount;
                        m.HollCount = sbh[0].HollCount;
                        m.HouKind = sbh[0].HouKind;
                        m.HouseCommend = sbh[0].HouseCommend;
                        // TraId is taken from the input, not from the server, because an update
                        // keeps the existing key.
                        m.TraId = sbh[0].TraId;
                        m.LastModify = sbh[0].LastModify.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        m.LooCount = sbh[0].LooCount;
                        m.Price = sbh[0].Price;
                        m.RecordStatus = sbh[0].RecordStatus;
                        m.Remark = sbh[0].Remark;
                        m.RoomCount = sbh[0].RoomCount;
                        m.Terrace = sbh[0].Terrace;
                        m.TraNo = sbh[0].TraNo;
                        m.HouseFeatures = sbh[0].HouseFeatures;
                        m.HouseFixings = sbh[0].HouseFixings;
                        m.CooperationContent = sbh[0].CooperationContent;
                        m.CooperationType = sbh[0].CooperationType;
                        ClientDAL.T_BZ_HouseTrade Da = new ClientDAL.T_BZ_HouseTrade();
                        // The local trade row is written before any image work, so image failures
                        // do not roll it back.
                        Da.Update(m);
                        // When the server sends no child list for this trade, the image loop is
                        // skipped.
                        if (mrs.ChildOperItems[i].Items != null)
                        {
                            for (int j = 0; j < mrs.ChildOperItems[i].Items.Count; j++)
                            {
                                // An id of 0 means retire: the local image row is soft-deleted by
                                // setting RecordStatus to 0 using the TraImgId the caller sent,
                                // and the file stays on disk.
                                if (mrs.ChildOperItems[i].Items[j].Obj == 0)
                                {
                                    string sql = "update T_BZ_HouseTradeImages set RecordStatus=0 where    TraImgId=" + img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.TraImgId;
                                    DbHelperOleDb.ExecuteSql(sql);
                                }
                                else
                                {
                                    ClientModel.T_BZ_HouseTradeImages timg = new ClientModel.T_BZ_HouseTradeImages();
                                    timg.CreateTime = img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.CreateTime;
                                    timg.CustId = img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.CustId;
                                    timg.FileName = img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.FileName;
                                    timg.IP = img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.IP;
                                    timg.TraId = img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.TraId;
                                    // The new image keeps the server-assigned TraImgId, so later
                                    // soft-deletes and title updates by id hit the same row
                                    // locally.
                                    timg.TraImgId = mrs.ChildOperItems[i].Items[j].Obj;
                                    timg.Path = img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.Path;
                                    timg.Size = img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.Size;
                                    timg.Title = img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.Title;
                                    timg.DefImg = img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.DefImg;
                                    // The same category mapping as the lease side: outside 2, room
                                    // 1, anything else 0.
                                    if (img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.CatalogId == ImgCatalog.House_Outside)
                                    {
                                        timg.CatalogId = 2;
                                    }
                                    else if (img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.CatalogId == ImgCatalog.House_Room)
                                    {
                                        timg.CatalogId = 1;
                                    }
                                    else
                                    {
                                        timg.CatalogId = 0;
                                    }
                                    ClientDAL.T_BZ_HouseTradeImages ImgDA = new ClientDAL.T_BZ_HouseTradeImages();
                                    // The stored CustId is always that of the current BasePubs
                                    // customer, overriding the value copied from the image.
                                    timg.CustId = BasePubs.Customer.CustId;
                                    timg.RecordStatus = 1;
                                    ImgDA.Add(timg);
                                    //保存到本地
                                    if (img[i].ArrayOfHouseTradeImgs[j].Imgs.Length > 0)
                                    {
                                        // The file path is built the same way as for leases: the
                                        // startup folder, then Path, then FileName, creating the
                                        // folder when needed. An empty Imgs array skips the write
                                        // only.
                                        string relativePath = Path.Combine(img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.Path, img[i].ArrayOfHouseTradeImgs[j].HouseTradeImgs.FileName);
                                        string fullPath = Path.Combine(Application.StartupPath, relativePath);
                                        string dir = Path.GetDirectoryName(fullPath);
                                        if (!Directory.Exists(dir))
                                        {
                                            Directory.CreateDirectory(dir);
                                        }
                                        // The bytes are written unchanged; no image decoding
                                        // happens on the update path.
                                        using (FileStream fs = new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                                        {
                                            using (BinaryWriter bw = new BinaryWriter(fs))
                                            {
                                                bw.Write(img[i].ArrayOfHouseTradeImgs[j].Imgs);
                                                bw.Flush();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The output gets one item per server parent result in the same order,
                    // including failed ones, which carry the server's message.
                    _OperatorResult.Items.Add(mrs.ParentOperResults[i]);
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 修改房源图片展示标题
        /// <summary>
        /// Changes image titles and default-image flags on the server, then applies each successful
        /// change to the local T_BZ_HouseLeaseImages row with the same LeaImgId.
        /// </summary>
        public static OperatorResult<bool> HouseLeaseImgTitle(Account acc, ServerModel.T_BZ_HouseLeaseImages[] imgTitles)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                // The server result r is what gets walked. Its items are expected to line up one
                // to one with imgTitles.
                OperatorResult<bool> r = ClientService.Service.HouseService.UpdateHouseLeaseImgTitle(acc, imgTitles);
                T_ObejctBaseFun Da = new T_ObejctBaseFun();
                // i walks imgTitles in step with r.Items and advances on every item, so a failed
                // row does not shift the mapping for the rows after it.
                int i = 0;
                foreach (RowResult<bool> rr in r.Items)
                {
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // Single quotes in Title are doubled so the text stays inside its SQL
                        // literal, and a null title is written as an empty string. DefImg goes in
                        // as quoted text, and the row is chosen by LeaImgId.
                        string sql = "update T_BZ_HouseLeaseImages set Title='" + (imgTitles[i].Title ?? "").Replace("'", "''") + "',DefImg='" + imgTitles[i].DefImg + "' where LeaImgId=" + imgTitles[i].LeaImgId;
                        Da.ExecSql(sql);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                // Any exception, including an index past the end of imgTitles, ends here and
                // yields one Error row.
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 修改房源图片展示标题
        /// <summary>
        /// Trade version of the title update. The server change comes first, then the local
        /// T_BZ_HouseTradeImages row is updated by TraImgId for each Success.
        /// </summary>
        public static OperatorResult<bool> HouseTradeImgTitle(Account acc, ServerModel.T_BZ_HouseTradeImages[] imgTitles)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                OperatorResult<bool> r = ClientService.Service.HouseService.UpdateHouseTradeImgTitle(acc, imgTitles);
                T_ObejctBaseFun Da = new T_ObejctBaseFun();
                // The index advances on every result, successful or not, keeping the results
                // paired with imgTitles by position.
                int i = 0;
                foreach (RowResult<bool> rr in r.Items)
                {
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // Same quoting rule as the lease version: quotes are doubled and a null
                        // becomes an empty title before the text is put into the statement.
                        string sql = "update T_BZ_HouseTradeImages set Title='" + (imgTitles[i].Title ?? "").Replace("'", "''") + "',DefImg='" + imgTitles[i].DefImg + "'  where TraImgId=" + imgTitles[i].TraImgId;
                        Da.ExecSql(sql);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 修改房屋租赁记录状态
        /// <summary>
        /// Deletes leases on the server by id. For each Success, it removes the lease's local image
        /// files, the local lease row and all of its publish and publish-log rows, then releases
        /// any site listing that had been imported as this lease.
        /// </summary>
        public static OperatorResult<bool> HouseLeaseDelete(Account acc, long[] sbh)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                // The server result is returned directly. Its items must line up with sbh, because
                // sbh[i] gives the lease id for result i.
                _OperatorResult = ClientService.Service.HouseService.DeleteHouseLease(acc, sbh);
                int i = 0;
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // The id comes from the caller's array at the same position as the result,
                        // not from the result object.
                        long leaId = sbh[i];
                        ClientDAL.T_BZ_HouseLease HouseLeaseBll = new ClientDAL.T_BZ_HouseLease();
                        // Files are removed before the lease row is deleted. DeleteLeaseImg reads
                        // Path and FileName from T_BZ_HouseLeaseImages and deletes only the files,
                        // leaving the image rows in place.
                        DeleteLeaseImg(leaId);
                        HouseLeaseBll.Delete(leaId);
                        // The image-publish, image-publish-log, publish and publish-log tables are
                        // cleared by LeaId across every site. If one statement throws, the later
                        // ones for this lease are skipped and the caller gets one Error row.
                        string sql = @"delete from T_BZ_HouseLeaseImgPublish where LeaId=" + leaId;
                        DbHelperOleDb.ExecuteSql(sql);
                        sql = @"delete from T_BZ_HouseLeaseImgPublishLog where LeaId=" + leaId;
                        DbHelperOleDb.ExecuteSql(sql);
                        sql = @"delete from T_BZ_HouseLeasePublish where LeaId=" + leaId;
                        DbHelperOleDb.ExecuteSql(sql);
                        sql = @"delete from T_BZ_HouseLeasePublishLog where LeaId=" + leaId;
                        DbHelperOleDb.ExecuteSql(sql);
                        // T_BZ_SiteHouseLease.IsImport is matched against the lease id here.
                        // Setting it back to 0 for the current customer's rows marks those site
                        // listings as no longer tied to a lease.
                        sql = "update T_BZ_SiteHouseLease set IsImport=0  where CustId=" + BasePubs.CustId + " and IsImport=" + leaId;
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    // The index advances on every result, so a failed server delete does not shift
                    // later ids.
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 修改房屋买卖记录状态
        /// <summary>
        /// Trade counterpart of HouseLeaseDelete. It deletes the trade on the server, then removes
        /// the image files, the local trade row and its publish data, and resets IsImport on
        /// matching site trade listings.
        /// </summary>
        public static OperatorResult<bool> HouseTradeDelete(Account acc, long[] sbh)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                _OperatorResult = ClientService.Service.HouseService.DeleteHouseTrade(acc, sbh);
                int i = 0;
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // The trade id is taken from the caller's array at the same position as
                        // this result.
                        long tradeId = sbh[i];
                        ClientDAL.T_BZ_HouseTrade HouseTradeBll = new ClientDAL.T_BZ_HouseTrade();
                        // Image files go first, while the image rows that hold their paths still
                        // exist. DeleteTradeImg removes only files.
                        DeleteTradeImg(tradeId);
                        HouseTradeBll.Delete(tradeId);
                        // Publish rows and their logs for this trade are removed for every site,
                        // one statement at a time through DbHelperOleDb.
                        string sql = @"delete from T_BZ_HouseTradeImgPublish where TraId=" + tradeId;
                        DbHelperOleDb.ExecuteSql(sql);
                        sql = @"delete from T_BZ_HouseTradeImgPublishLog where TraId=" + tradeId;
                        DbHelperOleDb.ExecuteSql(sql);
                        sql = @"delete from T_BZ_HouseTradePublish where TraId=" + tradeId;
                        DbHelperOleDb.ExecuteSql(sql);
                        sql = @"delete from T_BZ_HouseTradePublishLog where TraId=" + tradeId;
                        DbHelperOleDb.ExecuteSql(sql);
                        // The current customer's site trade listings whose IsImport equals this
                        // trade id are reset to 0.
                        sql = "update T_BZ_SiteHouseTrade set IsImport=0  where CustId=" + BasePubs.CustId + " and IsImport=" + tradeId;
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 租赁房源图片入库
        /// <summary>
        /// Uploads new lease images to the server. For each Success, it adds a local image row
        /// keyed by the server id and saves the picture as JPEG under the startup folder. Each
        /// server row yields one bool row in the result, with Obj true only when the local step
        /// ran.
        /// </summary>
        public static OperatorResult<bool> HouseLeaseImgAdd(Account acc, ServerModel.HouseLeaseImages[] sbh)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                // The server returns one long id per accepted image. Those ids become LeaImgId
                // locally.
                OperatorResult<long> r = ClientService.Service.HouseService.InsertHouseLeaseImages(acc, sbh);
                // count indexes sbh and advances only inside the Success branch.
                int count = 0;
                _OperatorResult.Items = new List<RowResult<bool>>();
                foreach (RowResult<long> rr in r.Items)
                {

                    bool t = false;
                    // The input image for this result is read at the current count position before
                    // the status check.
                    HouseLeaseImages img = sbh[count];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        t = true;
                        ClientModel.T_BZ_HouseLeaseImages m = new ClientModel.T_BZ_HouseLeaseImages();
                        m.CreateTime = img.HouseLeaseImgs.CreateTime;
                        m.CustId = img.HouseLeaseImgs.CustId;
                        m.FileName = img.HouseLeaseImgs.FileName;
                        m.IP = img.HouseLeaseImgs.IP;
                        m.LeaId = img.HouseLeaseImgs.LeaId;
                        // The local image keeps the server-assigned id, so both stores share one
                        // key.
                        m.LeaImgId = rr.Obj;
                        m.Path = img.HouseLeaseImgs.Path;
                        m.Size = img.HouseLeaseImgs.Size;
                        m.Title = img.HouseLeaseImgs.Title;
                        // New images start active (RecordStatus 1), so the title queries include
                        // them.
                        m.RecordStatus = 1;
                        m.DefImg = img.HouseLeaseImgs.DefImg;
                        // The category is stored as a number: House_Outside becomes 2, House_Room
                        // becomes 1, and any other category becomes 0, as on the update path.
                        if (img.HouseLeaseImgs.CatalogId == ImgCatalog.House_Outside)
                        {
                            m.CatalogId = 2;
                        }
                        else if (img.HouseLeaseImgs.CatalogId == ImgCatalog.House_Room)
                        {
                            m.CatalogId = 1;
                        }
                        else
                        {
                            m.CatalogId = 0;
                        }
                        ClientDAL.T_BZ_HouseLeaseImages Da = new ClientDAL.T_BZ_HouseLeaseImages();
                        // The local row is added before the file is written. If the bytes cannot
                        // be decoded, the row stays while the whole call returns a single Error
                        // row.
                        Da.Add(m);
                        if (img.Imgs.Length > 0)
                        {
                            // The relative Path and FileName are joined with Path.Combine and then
                            // placed under Application.StartupPath. The folder is created first
                            // when absent.
                            string relativePath = Path.Combine(img.HouseLeaseImgs.Path, img.HouseLeaseImgs.FileName);
                            string fullPath = Path.Combine(Application.StartupPath, relativePath);
                            string dir = Path.GetDirectoryName(fullPath);
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }
                            // The bytes are decoded with GDI+ and saved as JPEG whatever their
                            // original format. Image.FromStream throws on data that is not a
                            // supported image, and the outer catch handles that.
                            MemoryStream ms = new MemoryStream(img.Imgs);
                            Image imgPhoto = Image.FromStream(ms);
                            imgPhoto.Save(fullPath, ImageFormat.Jpeg);
                            ms.Close();
                        }
                        count++;
                    }
                    // The bool row mirrors the server's status and message. Obj is true exactly
                    // when the local mirror step ran.
                    RowResult<bool> rr1 = new RowResult<bool>();
                    rr1.OperResult = rr.OperResult;
                    rr1.Obj = t;
                    rr1.Message = rr.Message;
                    _OperatorResult.Items.Add(rr1);

                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 买卖房源图片入库
        /// <summary>
        /// Trade version of the image upload: server insert first, then for each Success a local
        /// T_BZ_HouseTradeImages row with the server TraImgId and a JPEG file under the startup
        /// folder.
        /// </summary>
        public static OperatorResult<bool> HouseTradeImgAdd(Account acc, ServerModel.HouseTradeImages[] sbh)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                OperatorResult<long> r = ClientService.Service.HouseService.InsertHouseTradeImages(acc, sbh);
                // As on the lease side, count moves forward only when a row succeeds.
                int count = 0;
                _OperatorResult.Items = new List<RowResult<bool>>();
                foreach (RowResult<long> rr in r.Items)
                {
                    bool t = false;
                    HouseTradeImages img = sbh[count];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        t = true;
                        ClientModel.T_BZ_HouseTradeImages m = new ClientModel.T_BZ_HouseTradeImages();
                        m.CreateTime = img.HouseTradeImgs.CreateTime;
                        m.CustId = img.HouseTradeImgs.CustId;
                        m.FileName = img.HouseTradeImgs.FileName;
                        m.IP = img.HouseTradeImgs.IP;
                        m.TraId = img.HouseTradeImgs.TraId;
                        // TraImgId is the server id from the result, keeping the local and remote
                        // image keys equal.
                        m.TraImgId = rr.Obj;
                        m.Path = img.HouseTradeImgs.Path;
                        m.Size = img.HouseTradeImgs.Size;
                        m.Title = img.HouseTradeImgs.Title;
                        m.RecordStatus = 1;
                        m.DefImg = img.HouseTradeImgs.DefImg;
                        // Same numeric category mapping as everywhere else in this class: outside
                        // 2, room 1, otherwise 0.
                        if (img.HouseTradeImgs.CatalogId == ImgCatalog.House_Outside)
                        {
                            m.CatalogId = 2;
                        }
                        else if (img.HouseTradeImgs.CatalogId == ImgCatalog.House_Room)
                        {
                            m.CatalogId = 1;
                        }
                        else
                        {
                            m.CatalogId = 0;
                        }
                        ClientDAL.T_BZ_HouseTradeImages Da = new ClientDAL.T_BZ_HouseTradeImages();
                        // The row is stored before the file. A decode failure after this point
                        // leaves the row without its file and ends the call with one Error row.
                        Da.Add(m);
                        if (img.Imgs.Length > 0)
                        {
                            string relativePath = Path.Combine(img.HouseTradeImgs.Path, img.HouseTradeImgs.FileName);
                            string fullPath = Path.Combine(Application.StartupPath, relativePath);
                            string dir = Path.GetDirectoryName(fullPath);
                            if (!Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }
                            // The upload bytes are re-encoded to JPEG at the computed path. An
                            // empty Imgs array skips this step.
                            MemoryStream ms = new MemoryStream(img.Imgs);
                            Image imgPhoto = Image.FromStream(ms);
                            imgPhoto.Save(fullPath, ImageFormat.Jpeg);
                            ms.Close();
                        }
                        count++;
                    }
                    // One bool row per server row. Obj reports whether the local copy was made.
                    RowResult<bool> rr1 = new RowResult<bool>();
                    rr1.OperResult = rr.OperResult;
                    rr1.Obj = t;
                    rr1.Message = rr.Message;
                    _OperatorResult.Items.Add(rr1);
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 删除买卖下所有图片
        /// <summary>
        /// 删除买卖下所有图片
        /// </summary>
        /// <param name="TraId"></param>
        public static void DeleteTradeImg(long TraId)
        {
            // Reads every stored image location for the trade, whatever its RecordStatus, so
            // soft-deleted images lose their files too. The image rows themselves are not touched.
            string sql = "select Path,FileName from T_BZ_HouseTradeImages where TraId=" + TraId;
            DataTable dt = DbHelperOleDb.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // The folder is combined with the startup path, but FileName is appended by
                    // plain concatenation, so Path must end with a separator. For example, img\
                    // plus a.jpg gives the startup folder, img, then a.jpg, while img without the
                    // trailing separator gives imga.jpg.
                    string path = System.IO.Path.Combine(Application.StartupPath, dr["Path"].ToString()) + dr["FileName"].ToString();
                    try
                    {
                        // Each failure is logged and the loop moves on, so one bad path does not
                        // stop the rest. A file that does not exist is not an error for
                        // File.Delete.
                        File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        Functions.WriteErrorLog(e.ToString());
                    }
                }
            }
        }
        #endregion
        #region 删除租赁下所有图片
        /// <summary>
        /// 删除租赁下所有图片
        /// </summary>
        /// <param name="LeaId"></param>
        public static void DeleteLeaseImg(long LeaId)
        {
            // Reads all stored image paths for the lease, including soft-deleted ones, so every
            // file that was ever saved for it is targeted.
            string sql = "select Path,FileName from T_BZ_HouseLeaseImages where LeaId=" + LeaId;
            DataTable dt = DbHelperOleDb.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // The file name is appended without a separator after Path.Combine, so a
                    // stored Path has to end with one for the name to land inside that folder.
                    string path = System.IO.Path.Combine(Application.StartupPath, dr["Path"].ToString()) + dr["FileName"].ToString();
                    try
                    {
                        // Delete failures are logged per file and the loop continues; an absent
                        // file is silently accepted by File.Delete.
                        File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        Functions.WriteErrorLog(e.ToString());
                    }
                }
            }
        }
        #endregion
        #region 租赁房源发布记录
        /// <summary>
        /// Records that leases were published to target sites. It stamps each entry with the
        /// customer's account on that site, inserts on the server, and for each Success stores a
        /// local publish row with the server id as LeaPubId.
        /// </summary>
        public static OperatorResult<bool> HouseLeasePublishAdd(Account account, ServerModel.T_BZ_HouseLeasePublish[] houseLeasePublish)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                foreach (ServerModel.T_BZ_HouseLeasePublish houselease in houseLeasePublish)
                {
                    // Null entries are skipped when filling Account, but they are still sent to
                    // the server inside the array. The account is looked up for the BasePubs
                    // customer, not from the account parameter.
                    if (null != houselease)
                    { houselease.Account = GetSiteAccount(BasePubs.Customer.CustId, houselease.SiteId); }
                }
                // The server must return one result per entry, in input order, for the positional
                // pairing below to hold.
                OperatorResult<long> r = ClientService.Service.HouseService.InsertHouseLeasePublish(account, houseLeasePublish);
                int count = 0;
                _OperatorResult.Items = new List<RowResult<bool>>();
                foreach (RowResult<long> rr in r.Items)
                {
                    bool t = false;
                    // The input entry is read at the current count position. count moves forward
                    // only after a successful local insert.
                    ServerModel.T_BZ_HouseLeasePublish pub = houseLeasePublish[count];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        t = true;
                        ClientModel.T_BZ_HouseLeasePublish m = new ClientModel.T_BZ_HouseLeasePublish();
                        m.CustId = pub.CustId;
                        m.LeaId = pub.LeaId;
                        // The server id becomes the local LeaPubId. The id-based delete and update
                        // overloads later look rows up by it.
                        m.LeaPubId = rr.Obj;
                        m.SiteId = pub.SiteId;
                        m.TargetId = pub.TargetId;
                        // LastPubTime is stored as text in the same millisecond format used for
                        // LastModify.
                        m.LastPubTime = pub.LastPubTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        ClientDAL.T_BZ_HouseLeasePublish Da = new ClientDAL.T_BZ_HouseLeasePublish();
                        Da.Add(m);
                        count++;
                    }
                    RowResult<bool> rr1 = new RowResult<bool>();
                    rr1.Message = rr.Message;
                    rr1.Obj = t;
                    rr1.OperResult = rr.OperResult;
                    // One bool row per server row, carrying the server's status and message. Obj
                    // is true only when the local row was added.
                    _OperatorResult.Items.Add(rr1);
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 房屋买卖发布记录
        /// <summary>
        /// Trade version of the publish record insert. It stamps site accounts, inserts on the
        /// server, and mirrors each Success into T_BZ_HouseTradePublish with the server TraPubId.
        /// </summary>
        public static OperatorResult<bool> HouseTradePublishAdd(Account account, ServerModel.T_BZ_HouseTradePublish[] houseTradePublish)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                foreach (ServerModel.T_BZ_HouseTradePublish htp in houseTradePublish)
                {
                    if (null != htp)
                    {
                        // The account comes from the local customer-site table for the BasePubs
                        // customer and this SiteId. An empty string is used when no row exists.
                        htp.Account = GetSiteAccount(BasePubs.Customer.CustId, htp.SiteId);
                    }
                }
                OperatorResult<long> r = ClientService.Service.HouseService.InsertHouseTradePublish(account, houseTradePublish);
                int count = 0;
                _OperatorResult.Items = new List<RowResult<bool>>();
                foreach (RowResult<long> rr in r.Items)
                {
                    // The input entry is read before the status check, at the count position that
                    // only advances on success.
                    ServerModel.T_BZ_HouseTradePublish pub = houseTradePublish[count];
                    bool t = false;
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        t = true;
                        ClientModel.T_BZ_HouseTradePublish m = new ClientModel.T_BZ_HouseTradePublish();
                        m.CustId = pub.CustId;
                        m.TraId = pub.TraId;
                        m.TraPubId = rr.Obj;
                        m.SiteId = pub.SiteId;
                        m.TargetId = pub.TargetId;
                        // The timestamp is stored as text in a year-month-day, 24-hour form with
                        // milliseconds, like the lease publish rows.
                        m.LastPubTime = pub.LastPubTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        ClientDAL.T_BZ_HouseTradePublish Da = new ClientDAL.T_BZ_HouseTradePublish();
                        Da.Add(m);
                        count++;
                    }
                    RowResult<bool> rr1 = new RowResult<bool>();
                    rr1.Message = rr.Message;
                    rr1.Obj = t;
                    rr1.OperResult = rr.OperResult;
                    _OperatorResult.Items.Add(rr1);
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 租赁房源图片发布记录
        /// <summary>
        /// Records that individual lease images were published to sites. It stamps site accounts,
        /// inserts on the server, and mirrors each Success into T_BZ_HouseLeaseImgPublish.
        /// </summary>
        public static OperatorResult<bool> HouseLeaseImagesPublishAdd(Account account, ServerModel.T_BZ_HouseLeaseImgPublish[] houseLeaseImgPublish)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                foreach (ServerModel.T_BZ_HouseLeaseImgPublish htp in houseLeaseImgPublish)
                {
                    if (null != htp)
                    {
                        htp.Account = GetSiteAccount(BasePubs.Customer.CustId, htp.SiteId);
                    }
                }
                // Results are paired with houseLeaseImgPublish by position, so both must be in the
                // same order.
                OperatorResult<long> r = ClientService.Service.HouseService.InsertHouseLeaseImagesPublish(account, houseLeaseImgPublish);
                int count = 0;
                _OperatorResult.Items = new List<RowResult<bool>>();
                foreach (RowResult<long> rr in r.Items)
                {
                    ServerModel.T_BZ_HouseLeaseImgPublish img = houseLeaseImgPublish[count];
                    bool t = false;
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        t = true;
                        ClientModel.T_BZ_HouseLeaseImgPublish m = new ClientModel.T_BZ_HouseLeaseImgPublish();
                        m.CustId = img.CustId;
                        m.LeaId = img.LeaId;
                        m.LeaImgId = img.LeaImgId;
                        // The server id is stored as LeaPubId. The id-based image-publish delete
                        // later removes rows by this key.
                        m.LeaPubId = rr.Obj;
                        // PubTime is copied directly, unlike the house publish rows, which format
                        // their time as text.
                        m.PubTime = img.PubTime;
                        m.SiteId = img.SiteId;
                        // TargetImgUrl is kept so GetHouseLeasePublishImgTitle can join it with
                        // the image's title and category.
                        m.TargetImgUrl = img.TargetImgUrl;
                        ClientDAL.T_BZ_HouseLeaseImgPublish Da = new ClientDAL.T_BZ_HouseLeaseImgPublish();
                        Da.Add(m);
                        count++;
                    }
                    RowResult<bool> rr1 = new RowResult<bool>();
                    rr1.Message = rr.Message;
                    rr1.Obj = t;
                    rr1.OperResult = rr.OperResult;
                    _OperatorResult.Items.Add(rr1);
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 房屋买卖图片发布记录
        /// <summary>
        /// Trade image version of the publish record insert. Here a local insert failure is only
        /// written to the debug log, and the row is still reported as mirrored.
        /// </summary>
        public static OperatorResult<bool> HouseTradeImagesPublishAdd(Account account, ServerModel.T_BZ_HouseTradeImgPublish[] houseTradeImgPublish)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                foreach (ServerModel.T_BZ_HouseTradeImgPublish htp in houseTradeImgPublish)
                {
                    if (null != htp)
                    {
                        htp.Account = GetSiteAccount(BasePubs.Customer.CustId, htp.SiteId);
                    }
                }
                OperatorResult<long> r = ClientService.Service.HouseService.InsertHouseTradeImagesPublish(account, houseTradeImgPublish);
                // The debug log records how many results came back, and each row's status below,
                // which helps trace mismatches between sent and returned counts.
                Functions.WriteDebugLog(r.Items.Count + "");
                int count = 0;
                _OperatorResult.Items = new List<RowResult<bool>>();
                foreach (RowResult<long> rr in r.Items)
                {
                    ServerModel.T_BZ_HouseTradeImgPublish img = houseTradeImgPublish[count];
                    bool t = false;
                    Functions.WriteDebugLog(rr.OperResult + "");
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        t = true;
                        ClientModel.T_BZ_HouseTradeImgPublish m = new ClientModel.T_BZ_HouseTradeImgPublish();
                        m.CustId = img.CustId;
                        m.TraId = img.TraId;
                        m.TraImgId = img.TraImgId;
                        // The server id is stored as TraPubImgId, the key that the trade
                        // publish-log handling later reads to find rows to delete.
                        m.TraPubImgId = rr.Obj;
                        m.PubTime = img.PubTime;
                        m.SiteId = img.SiteId;
                        m.TargetImgUrl = img.TargetImgUrl;

                        ClientDAL.T_BZ_HouseTradeImgPublish Da = new ClientDAL.T_BZ_HouseTradeImgPublish();
                        // A local insert failure goes only to the debug log and the row is still
                        // reported with Obj true, so this result reflects the server outcome
                        // rather than the local one.
                        try
                        {
                            Da.Add(m);
                        }
                        catch (Exception e)
                        {
                            Functions.WriteDebugLog(e.ToString() ?? "");
                        }
                        count++;
                    }
                    RowResult<bool> rr1 = new RowResult<bool>();
                    rr1.Message = rr.Message;
                    rr1.Obj = t;
                    rr1.OperResult = rr.OperResult;
                    _OperatorResult.Items.Add(rr1);
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 删除租赁的发布记录
        /// <summary>
        /// 删除租赁的发布记录
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="leasePubIds"></param>
        /// <returns></returns>
        public static OperatorResult<bool> HouseLeasePublishDelete(Account acc, long[] leasePubIds)
        {
            // Deletes publish records by id on the server. For each Success, it loads the local
            // publish row to learn its LeaId and SiteId, then clears every house and image publish
            // row for that lease on that site, not only the one id.
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                _OperatorResult = ClientService.Service.HouseService.DeleteHouseLeasePublish(acc, leasePubIds);
                int i = 0;
                string sql;
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    // The id is read before the success test, so the index stays aligned with the
                    // server results. More results than ids makes the indexer throw, which the
                    // catch turns into one Error row.
                    long leasePubId = leasePubIds[i];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        ClientDAL.T_BZ_HouseLeasePublish HouseLeasePublishBll = new ClientDAL.T_BZ_HouseLeasePublish();


                        // The id is narrowed to int for GetModel, so it has to fit in int range.
                        // When no local row is found, the null check skips the local deletes.
                        ClientModel.T_BZ_HouseLeasePublish hlp = HouseLeasePublishBll.GetModel((int)leasePubId);

                        if (null != hlp)
                        {
                            // Matching on LeaId and SiteId removes every local publish row for
                            // that lease and site, which can be more than the one id passed in.
                            sql = string.Format("delete from T_BZ_HouseLeasePublish where LeaId={0} and SiteId={1} ", hlp.LeaId, hlp.SiteId);
                            DbHelperOleDb.ExecuteSql(sql);

                            // Image publish rows for the same lease and site go too, so a lease
                            // that is no longer published on a site keeps no published images
                            // there.
                            sql = string.Format(" delete from T_BZ_HouseLeaseImgPublish where LeaId={0} and SiteId={1} ", hlp.LeaId, hlp.SiteId);
                            DbHelperOleDb.ExecuteSql(sql);
                        }
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        /// <summary>
        /// 删除租赁的发布记录
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="housePubs">房源ID和网站ID</param>
        /// <returns></returns>
        public static OperatorResult<bool> HouseLeasePublishDelete(Account acc, HousePub[] housePubs)
        {
            // Same effect as the id-based overload, but the caller supplies the lease id (HouseId)
            // and SiteId directly, so no local lookup is needed and a missing local row is not an
            // issue.
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                _OperatorResult = ClientService.Service.HouseService.DeleteHouseLeasePublish2(acc, housePubs);
                int i = 0;
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    // housePubs is indexed in step with the server results. i advances on every
                    // item.
                    HousePub hp = housePubs[i];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // The house and image publish rows for this lease on this site are
                        // removed; other sites are left as they are.
                        string sqlDeleteLeasePub = string.Format("delete from T_BZ_HouseLeasePublish where LeaId={0} and SiteId={1} ", hp.HouseId, hp.SiteId);
                        DbHelperOleDb.ExecuteSql(sqlDeleteLeasePub);

                        sqlDeleteLeasePub = string.Format(" delete from T_BZ_HouseLeaseImgPublish where LeaId={0} and SiteId={1} ", hp.HouseId, hp.SiteId);
                        DbHelperOleDb.ExecuteSql(sqlDeleteLeasePub);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 删除房屋买卖的发布记录
        /// <summary>
        /// 删除房屋买卖的发布记录
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="tradePubIds"></param>
        /// <returns></returns>
        public static OperatorResult<bool> HouseTradePublishDelete(Account acc, long[] tradePubIds)
        {
            // Trade version of the id-based publish delete. It looks up the local row to get TraId
            // and SiteId, then clears that trade's house and image publish rows on that site.
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                _OperatorResult = ClientService.Service.HouseService.DeleteHouseTradePublish(acc, tradePubIds);
                int i = 0;
                string sql;
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    // The id is paired with the result by position, read before the status test
                    // and advanced on every item.
                    long tradePubId = tradePubIds[i];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        ClientDAL.T_BZ_HouseTradePublish HouseTradePublishBll = new ClientDAL.T_BZ_HouseTradePublish();

                        // GetModel takes an int, so ids beyond int range cannot be looked up. A
                        // null model means nothing is removed locally.
                        ClientModel.T_BZ_HouseTradePublish hmp = HouseTradePublishBll.GetModel((int)tradePubId);

                        if (null != hmp)
                        {
                            // The delete keys on TraId and SiteId, so all local publish rows for
                            // that trade on that site are removed together.
                            sql = string.Format("delete from T_BZ_HouseTradePublish where TraId={0} and SiteId={1} ", hmp.TraId, hmp.SiteId);
                            DbHelperOleDb.ExecuteSql(sql);

                            sql = string.Format(" delete from T_BZ_HouseTradeImgPublish where TraId={0} and SiteId={1} ", hmp.TraId, hmp.SiteId);
                            DbHelperOleDb.ExecuteSql(sql);
                        }
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        /// <summary>
        /// 删除房屋买卖的发布记录
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="housePubs"></param>
        /// <returns></returns>
        public static OperatorResult<bool> HouseTradePublishDelete(Account acc, HousePub[] housePubs)
        {
            // HousePub overload for trades. HouseId is the trade id, and together with SiteId it
            // selects the local publish and image publish rows to delete after server Success.
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {

                _OperatorResult = ClientService.Service.HouseService.DeleteHouseTradePublish2(acc, housePubs);
                int i = 0;
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    HousePub hp = housePubs[i];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // Both deletes run only after the server reports Success for this
                        // position. Failed rows leave the local data untouched.
                        string sqlDeleteTradePub = string.Format("delete from T_BZ_HouseTradePublish where TraId={0} and SiteId={1} ", hp.HouseId, hp.SiteId);
                        DbHelperOleDb.ExecuteSql(sqlDeleteTradePub);

                        sqlDeleteTradePub = string.Format(" delete from T_BZ_HouseTradeImgPublish where TraId={0} and SiteId={1} ", hp.HouseId, hp.SiteId);
                        DbHelperOleDb.ExecuteSql(sqlDeleteTradePub);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region  删除租赁的图片发布记录

        /// <summary>
        /// Deletes lease image publish rows by their key, first on the server and then locally
        /// through the DAL Delete, which takes an int.
        /// </summary>
        public static OperatorResult<bool> HouseLeaseImagesPublishDelete(Account acc, long[] leaseImgsPubIds)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                _OperatorResult = ClientService.Service.HouseService.DeleteHouseLeaseImgPublish(acc, leaseImgsPubIds);
                int i = 0;
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    // The key is read at the same position as the result, and i advances every
                    // iteration.
                    long leaseImgPubId = leaseImgsPubIds[i];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        ClientDAL.T_BZ_HouseLeaseImgPublish HouseLeaseImgPublishBll = new ClientDAL.T_BZ_HouseLeaseImgPublish();
                        // Narrowing to int means keys outside int range would address a different
                        // value. Callers pass ids read from the local LeaPubId column.
                        HouseLeaseImgPublishBll.Delete((int)leaseImgPubId);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        /// <summary>
        /// 删除租赁的图片发布记录
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="leaseImgPubs"></param>
        /// <returns></returns>
        public static OperatorResult<bool> HouseLeaseImagesPublishDelete(Account acc, HouseImgPub[] leaseImgPubs)
        {
            // Removes every local publish row for one lease image on one site after the server
            // accepts the delete. ImgId is matched against LeaImgId.
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                _OperatorResult = ClientService.Service.HouseService.DeleteHouseLeaseImgPublish2(acc, leaseImgPubs);
                int i = 0;
                string sqlDeleteLeaseImgPub = "";
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    HouseImgPub imgPub = leaseImgPubs[i];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // The statement is rebuilt for each successful row from ImgId and SiteId.
                        // Both are inserted as plain numbers.
                        sqlDeleteLeaseImgPub = string.Format(" delete from T_BZ_HouseLeaseImgPublish where LeaImgId={0} and SiteId={1} ", imgPub.ImgId, imgPub.SiteId);
                        DbHelperOleDb.ExecuteSql(sqlDeleteLeaseImgPub);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }

        #endregion
        #region 删除房屋买卖的图片发布记录
        /// <summary>
        /// Trade image version of the key-based delete: server first, then the local
        /// T_BZ_HouseTradeImgPublish row by its int-narrowed key for each Success.
        /// </summary>
        public static OperatorResult<bool> HouseTradeImagesPublishDelete(Account acc, long[] tradeImgsPubIds)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                _OperatorResult = ClientService.Service.HouseService.DeleteHouseTradeImgPublish(acc, tradeImgsPubIds);
                int i = 0;
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    long tradeImgPubId = tradeImgsPubIds[i];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        ClientDAL.T_BZ_HouseTradeImgPublish HouseTradeImgPublishBll = new ClientDAL.T_BZ_HouseTradeImgPublish();
                        // The local row is deleted only after the server confirms. A failed server
                        // row keeps the local row.
                        HouseTradeImgPublishBll.Delete((int)tradeImgPubId);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        /// <summary>
        /// 删除房屋买卖的图片发布记录
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="tradeImgPubs"></param>
        /// <returns></returns>
        public static OperatorResult<bool> HouseTradeImagesPublishDelete(Account acc, HouseImgPub[] tradeImgPubs)
        {
            // Trade image version of the HouseImgPub delete. It removes the local publish rows for
            // TraImgId and SiteId for each position the server accepted.
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                _OperatorResult = ClientService.Service.HouseService.DeleteHouseTradeImgPublish2(acc, tradeImgPubs);
                int i = 0;
                string sqlDeleteTradeImgPub = "";
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    HouseImgPub imgPub = tradeImgPubs[i];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // One statement per successful row, keyed by image and site, so other
                        // sites that show the same image keep their records.
                        sqlDeleteTradeImgPub = string.Format(" delete from T_BZ_HouseTradeImgPublish where TraImgId={0} and SiteId={1} ", imgPub.ImgId, imgPub.SiteId);
                        DbHelperOleDb.ExecuteSql(sqlDeleteTradeImgPub);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion

        #region 更新租赁的发布记录
        /// <summary>
        /// Refreshes publish time on the server by publish id. Locally, the current client time is
        /// written to the T_BZ_HouseLeaseImgPublish rows whose LeaPubId matches.
        /// </summary>
        public static OperatorResult<bool> HouseLeasePublishUpdate(Account acc, long[] leasePubIds)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                _OperatorResult = ClientService.Service.HouseService.UpdateHouseLeasePublish(acc, leasePubIds);
                int i = 0;
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    // The id is taken by position before the status test; the index moves on every
                    // iteration.
                    long leasePubId = leasePubIds[i];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // The timestamp comes from the client clock at the moment of the update,
                        // written as text with milliseconds.
                        string sql = @"Update T_BZ_HouseLeaseImgPublish set LastPubTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' where LeaPubId=" + leasePubId;
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        /// <summary>
        /// 更新租赁的发布记录
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="leaPubs"></param>
        /// <returns></returns>
        public static OperatorResult<bool> HouseLeasePublishUpdate(Account acc, HousePub[] leaPubs)
        {
            // Refreshes publish time for lease and site pairs. On server Success, the local
            // T_BZ_HouseLeasePublish rows for that LeaId and SiteId get the current client time.
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                _OperatorResult = ClientService.Service.HouseService.UpdateHouseLeasePublish2(acc, leaPubs);
                int i = 0;
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    HousePub hp = leaPubs[i];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // The statement is built from the pair at the same position as this
                        // result, so the pairs must be in the order they were sent.
                        string sqlUpdateLeasePub = @"Update T_BZ_HouseLeasePublish set LastPubTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' where LeaId=" + hp.HouseId + " and SiteId=" + hp.SiteId;
                        DbHelperOleDb.ExecuteSql(sqlUpdateLeasePub);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }

        #endregion
        #region 更新房屋买卖的发布记录
        /// <summary>
        /// Trade version of the id-based refresh. After server Success, the current time is written
        /// to T_BZ_HouseTradeImgPublish rows with the matching TraPubId.
        /// </summary>
        public static OperatorResult<bool> HouseTradePublishUpdate(Account acc, long[] tradePubIds)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                _OperatorResult = ClientService.Service.HouseService.UpdateHouseTradePublish(acc, tradePubIds);
                int i = 0;
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    long tradePubId = tradePubIds[i];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // The timestamp is written as text with milliseconds, taken from the
                        // client clock.
                        string sql = @" Update T_BZ_HouseTradeImgPublish set LastPubTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' where TraPubId=" + tradePubId;
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        /// <summary>
        /// Trade version of the pair-based refresh. It updates LastPubTime on the local
        /// T_BZ_HouseTradePublish rows for TraId and SiteId after the server accepts each position.
        /// </summary>
        public static OperatorResult<bool> HouseTradePublishUpdate(Account acc, HousePub[] tradePubs)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                _OperatorResult = ClientService.Service.HouseService.UpdateHouseTradePublish2(acc, tradePubs);
                int i = 0;
                foreach (RowResult<bool> rr in _OperatorResult.Items)
                {
                    HousePub hp = tradePubs[i];
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        // HouseId is used as the trade id here; the row is chosen by both keys, so
                        // other sites keep their own times.
                        string sql = @" Update T_BZ_HouseTradePublish set LastPubTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "' where TraId=" + hp.HouseId
                            + " and SiteId=" + hp.SiteId;
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    i++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 租赁房源发布记录日志
        /// <summary>
        /// Stores lease publish logs. Entries with Result 1 are kept locally only, and the others
        /// are sent to the server one at a time. Each accepted entry becomes a local log row. When
        /// a log has Result 2 and PubType 1, the lease's image publish records for that site are
        /// deleted as well.
        /// </summary>
        public static OperatorResult<bool> HouseLeasePublishLogAdd(Account account, ServerModel.T_BZ_HouseLeasePublishLog[] houseLeasePublish)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                // r is assembled here from synthetic and server rows instead of coming from one
                // server call, so its order is the order of the non-null inputs.
                OperatorResult<long> r = new OperatorResult<long>();
                r.Items = new List<RowResult<long>>();
                foreach (ServerModel.T_BZ_HouseLeasePublishLog log in houseLeasePublish)
                {
                    if (null != log)
                    {
                        log.Account = GetSiteAccount(BasePubs.Customer.CustId, log.SiteId);
                        // Entries with Result 1 never reach the server. A synthetic Success row
                        // with Obj 0 stands in for them, so their local log row gets LeaPubId 0.
                        if (log.Result == 1)
                        {
                            RowResult<long> row = new RowResult<long>();
                            row.Message = "";
                            row.Obj = 0;
                            row.OperResult = OperResultEnum.Success;
                            r.Items.Add(row);
                        }
                        else
                        {
                            // One call per log keeps the results in input order. Items[0] takes
                            // the single result the server returns for that one entry.
                            r.Items.Add(ClientService.Service.HouseService.InsertHouseLeasePublishLog(account, new ServerModel.T_BZ_HouseLeasePublishLog[] { log }).Items[0]);
                        }
                    }
                }

                int count = 0;

                _OperatorResult.Items = new List<RowResult<bool>>();
                foreach (RowResult<long> rr in r.Items)
                {
                    // The null-filtered input is indexed by count to match r.Items. For example,
                    // inputs [A with Result 1, null, B with Result 0] give r.Items [synthetic,
                    // server row]; count 0 picks A and count 1 picks B.
                    ServerModel.T_BZ_HouseLeasePublishLog houseLeasePublishLog = houseLeasePublish.Where(l => null != l).ElementAt(count);
                    bool t = false;
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        t = true;
                        ClientModel.T_BZ_HouseLeasePublishLog m = new ClientModel.T_BZ_HouseLeasePublishLog();
                        m.CostTime = houseLeasePublishLog.CostTime;
                        m.CustId = houseLeasePublishLog.CustId;
                        m.DataSize = houseLeasePublishLog.DataSize;
                        m.LeaId = houseLeasePublishLog.LeaId;
                        // The server id becomes LeaPubId. For entries with Result 1 it is the 0
                        // from the synthetic row.
                        m.LeaPubId = rr.Obj;
                        m.Message = houseLeasePublishLog.Message;
                        m.PubTime = houseLeasePublishLog.PubTime;
                        m.PubType = houseLeasePublishLog.PubType;
                        // Local log rows are always written with RecordStatus 0, whatever the
                        // input carries.
                        m.RecordStatus = 0;
                        m.Result = houseLeasePublishLog.Result;
                        m.SiteId = houseLeasePublishLog.SiteId;
                        m.TargetId = houseLeasePublishLog.TargetId;
                        m.TryTimes = houseLeasePublishLog.TryTimes;
                        ClientDAL.T_BZ_HouseLeasePublishLog Da = new ClientDAL.T_BZ_HouseLeasePublishLog();
                        Da.Add(m);

                        // When Result is 2 and PubType is 1, every local image publish row for
                        // this customer, lease and site is collected and removed through
                        // HouseLeaseImagesPublishDelete, which deletes on the server first and
                        // then locally.
                        if (m.Result == 2 && m.PubType == 1)
                        {
                            ClientDAL.T_BZ_HouseLeaseImgPublish leaseImgPublishDA = new ClientDAL.T_BZ_HouseLeaseImgPublish();
                            // The filter is built from numeric fields only: the log's CustId,
                            // LeaId and SiteId.
                            DataSet ds = leaseImgPublishDA.GetList(" CustId=" + m.CustId + " and LeaId=" + m.LeaId + " and SiteId=" + m.SiteId);
                            DataTable dt = ds.Tables[0];
                            List<long> leasePubImgIds = new List<long>();
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    // The column is read through string concatenation, so DBNull
                                    // becomes an empty string, which Convert.ToInt64 rejects with
                                    // a FormatException that the outer catch turns into one Error
                                    // row. Only positive ids are kept.
                                    long leaImgPubId = Convert.ToInt64("" + dr["LeaPubId"]);
                                    if (leaImgPubId > 0)
                                    {
                                        leasePubImgIds.Add(leaImgPubId);
                                    }
                                }
                            }

                            if (leasePubImgIds.Count > 0)
                            {
                                // The nested call's result is ignored and it has its own catch, so
                                // the log row is still reported as Success even if those deletes
                                // fail.
                                HouseLeaseImagesPublishDelete(account, leasePubImgIds.ToArray());
                            }

                        }

                    }
                    RowResult<bool> rr1 = new RowResult<bool>();
                    rr1.OperResult = rr.OperResult;
                    rr1.Obj = t;
                    rr1.Message = rr.Message;
                    _OperatorResult.Items.Add(rr1);
                    // count advances on every result, not only on Success, so it keeps pace with
                    // the filtered input list.
                    count++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        /// <summary>
        /// Trade version of the publish-log handling. Result 1 entries stay local with id 0, others
        /// go to the server one by one, and Result 2 with PubType 1 also clears the trade's image
        /// publish records for that site.
        /// </summary>
        public static OperatorResult<bool> HouseTradePublishLogAdd(Account account, ServerModel.T_BZ_HouseTradePublishLog[] houseTradePublish)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                OperatorResult<long> r = new OperatorResult<long>();
                r.Items = new List<RowResult<long>>();
                foreach (ServerModel.T_BZ_HouseTradePublishLog log in houseTradePublish)
                {
                    if (null != log)
                    {
                        log.Account = GetSiteAccount(BasePubs.Customer.CustId, log.SiteId);
                        // Result 1 gets a synthetic Success row with Obj 0 instead of a server
                        // call, so such logs are stored locally with TraPubId 0.
                        if (log.Result == 1)
                        {
                            RowResult<long> row = new RowResult<long>();
                            row.Message = "";
                            row.Obj = 0;
                            row.OperResult = OperResultEnum.Success;
                            r.Items.Add(row);
                        }
                        else
                        {
                            // Each non-Result-1 log is sent alone and its first result item is
                            // taken, preserving order against the non-null inputs.
                            r.Items.Add(ClientService.Service.HouseService.InsertHouseTradePublishLog(account, new ServerModel.T_BZ_HouseTradePublishLog[] { log }).Items[0]);
                        }
                    }
                }
                int count = 0;

                _OperatorResult.Items = new List<RowResult<bool>>();
                foreach (RowResult<long> rr in r.Items)
                {
                    // The non-null inputs are indexed by count. Nulls were skipped when building
                    // r, so filtering them here keeps both sequences aligned.
                    ServerModel.T_BZ_HouseTradePublishLog houseTradePublishLog = houseTradePublish.Where(l => null != l).ElementAt(count);
                    bool t = false;
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        t = true;
                        ClientModel.T_BZ_HouseTradePublishLog m = new ClientModel.T_BZ_HouseTradePublishLog();
                        m.CostTime = houseTradePublishLog.CostTime;
                        m.CustId = houseTradePublishLog.CustId;
                        m.DataSize = houseTradePublishLog.DataSize;
                        m.TraId = houseTradePublishLog.TraId;
                        m.TraPubId = rr.Obj;
                        m.Message = houseTradePublishLog.Message;
                        m.PubTime = houseTradePublishLog.PubTime;
                        m.PubType = houseTradePublishLog.PubType;
                        m.RecordStatus = 0;
                        m.Result = houseTradePublishLog.Result;
                        m.SiteId = houseTradePublishLog.SiteId;
                        m.TargetId = houseTradePublishLog.TargetId;
                        m.TryTimes = houseTradePublishLog.TryTimes;
                        ClientDAL.T_BZ_HouseTradePublishLog Da = new ClientDAL.T_BZ_HouseTradePublishLog();
                        Da.Add(m);


                        // The same trigger as the lease side: Result 2 together with PubType 1
                        // removes this trade's image publish rows for the site, both remotely and
                        // locally.
                        if (m.Result == 2 && m.PubType == 1)
                        {
                            ClientDAL.T_BZ_HouseTradeImgPublish tradeImgPublishDA = new ClientDAL.T_BZ_HouseTradeImgPublish();
                            DataSet ds = tradeImgPublishDA.GetList(" CustId=" + m.CustId + " and TraId=" + m.TraId + " and SiteId=" + m.SiteId);
                            DataTable dt = ds.Tables[0];
                            List<long> tradePubImgIds = new List<long>();
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    // For trades the key column is TraPubImgId. An empty value
                                    // makes the conversion throw, ending the call with one Error
                                    // row, and zero or negative ids are dropped.
                                    long TraImgPubId = Convert.ToInt64("" + dr["TraPubImgId"]);
                                    if (TraImgPubId > 0)
                                    {
                                        tradePubImgIds.Add(TraImgPubId);
                                    }
                                }
                            }

                            if (tradePubImgIds.Count > 0)
                            {
                                // The nested delete's own result is not checked. Its failures are
                                // logged inside it and do not change this row's status.
                                HouseTradeImagesPublishDelete(account, tradePubImgIds.ToArray());
                            }
                        }

                    }
                    RowResult<bool> rr1 = new RowResult<bool>();
                    rr1.Message = rr.Message;
                    rr1.Obj = t;
                    rr1.OperResult = rr.OperResult;
                    _OperatorResult.Items.Add(rr1);
                    count++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        /// <summary>
        /// Sends lease publish logs to the server in one call, with no local mirroring and no
        /// result returned. Failures are only logged.
        /// </summary>
        public static void HouseLeasePublishLogAdd2(Account account, ServerModel.T_BZ_HouseLeasePublishLog[] houseLeasePublish)
        {
            try
            {
                foreach (ServerModel.T_BZ_HouseLeasePublishLog log in houseLeasePublish)
                {
                    if (null != log)
                    {
                        // Each non-null log gets the customer's site account before sending; null
                        // entries stay in the array as they are.
                        log.Account = GetSiteAccount(BasePubs.Customer.CustId, log.SiteId);
                    }
                }
                // The server result is discarded, so per-row failures are not seen by the caller
                // or written to the log.
                ClientService.Service.HouseService.InsertHouseLeasePublishLog(account, houseLeasePublish);

            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());

            }

        }
        #endregion
        #region 房屋买卖发布记录日志
        /// <summary>
        /// Trade version of the one-shot log upload: site accounts are filled in, the array goes to
        /// the server in one call, and the result is dropped.
        /// </summary>
        public static void HouseTradePublishLogAdd2(Account account, ServerModel.T_BZ_HouseTradePublishLog[] houseTradePublish)
        {
            try
            {
                foreach (ServerModel.T_BZ_HouseTradePublishLog log in houseTradePublish)
                {
                    if (null != log)
                    {
                        log.Account = GetSiteAccount(BasePubs.Customer.CustId, log.SiteId);
                    }
                }
                // Only exceptions are logged; a server-side rejection of individual rows goes
                // unnoticed here.
                ClientService.Service.HouseService.InsertHouseTradePublishLog(account, houseTradePublish);

            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());

            }
        }

        #endregion
        #region 租赁房源图片发布记录日志
        /// <summary>
        /// Stores lease image publish logs in the same way as HouseLeasePublishLogAdd: Result 1
        /// entries stay local with id 0, others go to the server one at a time, and each accepted
        /// entry becomes a local log row tied to HouseId.
        /// </summary>
        public static OperatorResult<bool> HouseLeaseImagesLogPublishAdd(Account account, ServerModel.T_BZ_HouseLeaseImgPublishLog[] houseLeaseImgPublishLog, long HouseId)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {

                OperatorResult<long> r = new OperatorResult<long>();
                r.Items = new List<RowResult<long>>();
                foreach (ServerModel.T_BZ_HouseLeaseImgPublishLog log in houseLeaseImgPublishLog)
                {
                    if (null != log)
                    {
                        log.Account = GetSiteAccount(BasePubs.Customer.CustId, log.SiteId);
                        // A Result 1 log is answered locally with a synthetic Success row carrying
                        // Obj 0, so no server call is made for it.
                        if (log.Result == 1)
                        {
                            RowResult<long> row = new RowResult<long>();
                            row.Message = "";
                            row.Obj = 0;
                            row.OperResult = OperResultEnum.Success;
                            r.Items.Add(row);
                        }
                        else
                        {
                            // Single-entry calls keep the results in the same order as the
                            // non-null logs. The first item of each response is used.
                            r.Items.Add(ClientService.Service.HouseService.InsertHouseLeaseImgPublishLog(account, new ServerModel.T_BZ_HouseLeaseImgPublishLog[] { log }).Items[0]);
                        }
                    }
                }
                int count = 0;
                _OperatorResult.Items = new List<RowResult<bool>>();
                foreach (RowResult<long> rr in r.Items)
                {
                    // Filtering out nulls before ElementAt keeps plog aligned with r.Items, which
                    // was built only from non-null logs.
                    ServerModel.T_BZ_HouseLeaseImgPublishLog plog = houseLeaseImgPublishLog.Where(l => null != l).ElementAt(count);
                    bool t = false;
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        t = true;
                        ClientModel.T_BZ_HouseLeaseImgPublishLog m = new ClientModel.T_BZ_HouseLeaseImgPublishLog();
                        m.CostTime = plog.CostTime;
                        m.CustId = plog.CustId;
                        m.DataSize = plog.DataSize;
                        // The lease id comes from the HouseId parameter, not from the log entry,
                        // so every row written in this call belongs to that one lease.
                        m.LeaId = HouseId;
                        m.LeaImgId = plog.LeaImgId;
                        m.LeaPubId = rr.Obj;
                        m.Message = plog.Message;
                        m.PubTime = plog.PubTime;
                        m.PubType = plog.PubType;
                        m.RecordStatus = 0;
                        m.Result = plog.Result;
                        m.SiteId = plog.SiteId;
                        // The local TargetImgUrl column is filled from the log's TargetId.
                        m.TargetImgUrl = plog.TargetId;
                        m.TryTimes = plog.TryTimes;
                        ClientDAL.T_BZ_HouseLeaseImgPublishLog Da = new ClientDAL.T_BZ_HouseLeaseImgPublishLog();
                        Da.Add(m);
                    }
                    RowResult<bool> rr1 = new RowResult<bool>();
                    rr1.OperResult = rr.OperResult;
                    rr1.Obj = t;
                    rr1.Message = rr.Message;
                    _OperatorResult.Items.Add(rr1);
                    count++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 插入楼盘匹配
        /// <summary>
        /// Uploads building matching logs and only reports trouble. Rows whose Obj is false have
        /// their messages gathered into one error-log line, and nothing is returned.
        /// </summary>
        public static void InsertBuildingMatchingLogAdd(Account account, ServerModel.T_BZ_BuildingMatchingLog[] BuildingMatchingLog)
        {
            try
            {
                // The service address is resolved from the master on first use, when HouseService
                // has not been set up yet.
                if (Service.HouseService == null)
                {
                    Service.GetServiceAddressFromMaster(account);
                }
                var oor = Service.HouseService.InsertbuildingMatchingLog(account, BuildingMatchingLog);
                if (oor != null)
                {
                    string errMsg = "";
                    foreach (var row in oor.Items)
                    {
                        // Failure messages are joined with a trailing comma. Two failing rows with
                        // messages A and B give A,B, in the log.
                        if (row != null && row.Obj == false)
                        {
                            errMsg += row.Message + ",";
                        }
                    }
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        Functions.WriteErrorLog("小区匹配时失败，消息：" + errMsg);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions here go to the debug log, not the error log used by the other
                // methods.
                Functions.WriteDebugLog(e.ToString());

            }

        }
        #endregion
        #region 房屋买卖图片发布记录日志
        /// <summary>
        /// Trade version of the image publish log handling. Result 1 entries stay local with id 0,
        /// others go to the server singly, and accepted entries become local rows tied to the
        /// HouseId trade.
        /// </summary>
        public static OperatorResult<bool> HouseTradeImagesPublishLogAdd(Account account, ServerModel.T_BZ_HouseTradeImgPublishLog[] houseTradeImgPublishLog, long HouseId)
        {
            OperatorResult<bool> _OperatorResult = new OperatorResult<bool>();
            try
            {
                OperatorResult<long> r = new OperatorResult<long>();
                r.Items = new List<RowResult<long>>();

                foreach (ServerModel.T_BZ_HouseTradeImgPublishLog log in houseTradeImgPublishLog)
                {
                    if (null != log)
                    {
                        log.Account = GetSiteAccount(BasePubs.Customer.CustId, log.SiteId);
                        if (log.Result == 1)
                        {
                            RowResult<long> row = new RowResult<long>();
                            row.Message = "";
                            row.Obj = 0;
                            row.OperResult = OperResultEnum.Success;
                            r.Items.Add(row);
                        }
                        else
                        {
                            r.Items.Add(ClientService.Service.HouseService.InsertHouseTradeImgPublishLog(account, new ServerModel.T_BZ_HouseTradeImgPublishLog[] { log }).Items[0]);
                        }
                    }
                }
                int count = 0;
                _OperatorResult.Items = new List<RowResult<bool>>();
                foreach (RowResult<long> rr in r.Items)
                {
                    // The index walks the non-null logs in step with r.Items, since both skip the
                    // same nulls.
                    ServerModel.T_BZ_HouseTradeImgPublishLog thlog = houseTradeImgPublishLog.Where(l => null != l).ElementAt(count);
                    bool t = false;
                    if (rr.OperResult == OperResultEnum.Success)
                    {
                        t = true;
                        ClientModel.T_BZ_HouseTradeImgPublishLog m = new ClientModel.T_BZ_HouseTradeImgPublishLog();
                        m.CostTime = thlog.CostTime;
                        m.CustId = thlog.CustId;
                        m.DataSize = thlog.DataSize;
                        // TraId comes from the HouseId parameter, so every log stored by this call
                        // is attached to that one trade.
                        m.TraId = HouseId;
                        m.TraImgId = thlog.TraImgId;
                        m.TraPubImgId = rr.Obj;
                        m.Message = thlog.Message;
                        m.PubTime = thlog.PubTime;
                        m.PubType = thlog.PubType;
                        m.RecordStatus = 0;
                        m.Result = thlog.Result;
                        m.SiteId = thlog.SiteId;
                        // The log's TargetId is kept in the local TargetImgUrl column.
                        m.TargetImgUrl = thlog.TargetId;
                        m.TryTimes = thlog.TryTimes;
                        ClientDAL.T_BZ_HouseTradeImgPublishLog Da = new ClientDAL.T_BZ_HouseTradeImgPublishLog();
                        Da.Add(m);
                    }
                    RowResult<bool> rr1 = new RowResult<bool>();
                    rr1.Message = rr.Message;
                    rr1.Obj = t;
                    rr1.OperResult = rr.OperResult;
                    _OperatorResult.Items.Add(rr1);
                    count++;
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
                RowResult<bool> rr = new RowResult<bool>();
                rr.Obj = false;
                rr.OperResult = OperResultEnum.Error;
                rr.Message = e.Message.ToString();
                List<RowResult<bool>> rrs = new List<RowResult<bool>>();
                rrs.Add(rr);
                _OperatorResult.Items = rrs;
                return _OperatorResult;
            }
            return _OperatorResult;
        }
        #endregion
        #region 引擎中删除网站的所有发布记录
        /// <summary>
        /// 引擎中删除网站的所有发布记录
        /// </summary>
        /// <param name="SiteId"></param>
        public static void DeleteHouseLeasePublishForSite(long CustId, long SiteId)
        {
            // Clears this customer's four local lease publish tables for one site. No server call
            // is made, so the remote records are left as they are.
            string sql = "delete from T_BZ_HouseLeasePublish where CustId=" + CustId + " and SiteId=" + SiteId;
            T_ObejctBaseFun Da = new T_ObejctBaseFun();
            Da.ExecSql(sql);
            // The logs are removed along with the publish rows, so nothing local remains that ties
            // this customer's leases to the site.
            sql = "delete from T_BZ_HouseLeasePublishLog where CustId=" + CustId + " and SiteId=" + SiteId;
            Da.ExecSql(sql);

            sql = "delete from T_BZ_HouseLeaseImgPublish where CustId=" + CustId + " and SiteId=" + SiteId;
            Da.ExecSql(sql);
            sql = "delete from T_BZ_HouseLeaseImgPublishLog where CustId=" + CustId + " and SiteId=" + SiteId;
            Da.ExecSql(sql);
        }
        /// <summary>
        /// 引擎中删除网站的所有发布记录
        /// </summary>
        /// <param name="SiteId"></param>
        public static void DeleteHouseTradePublishForSite(long CustId, long SiteId)
        {
            // Local-only cleanup of the trade publish, publish log, image publish and image
            // publish log tables for one customer and site.
            string sql = "delete from T_BZ_HouseTradePublish where CustId=" + CustId + " and SiteId=" + SiteId;
            T_ObejctBaseFun Da = new T_ObejctBaseFun();
            Da.ExecSql(sql);
            sql = "delete from T_BZ_HouseTradePublishLog where CustId=" + CustId + " and SiteId=" + SiteId;
            Da.ExecSql(sql);

            sql = "delete from  T_BZ_HouseTradeImgPublish where CustId=" + CustId + " and SiteId=" + SiteId;
            Da.ExecSql(sql);

            sql = "delete from T_BZ_HouseTradeImgPublishLog where CustId=" + CustId + " and SiteId=" + SiteId;
            Da.ExecSql(sql);
        }
        /// <summary>
        /// 获取网站账号
        /// </summary>
        /// <returns>网站账号</returns>
        public static string GetSiteAccount(long CustId, long SiteId)
        {
            // Returns the SiteAccount of the first matching row, or an empty string when the
            // customer has no row for the site.
            string siteAccount = "";
            string sql = "select SiteAccount from T_BZ_CustomerSite where CustId=" + CustId + " and SiteId=" + SiteId;
            T_ObejctBaseFun baseDA = new ClientDAL.T_ObejctBaseFun();
            DataSet ds = baseDA.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (null != dt && dt.Rows.Count > 0)
            {
                // Concatenating with an empty string turns a DBNull column into an empty string as
                // well, so callers never receive null.
                siteAccount = "" + dt.Rows[0]["SiteAccount"];
            }
            return siteAccount;
        }
        /// <summary>
        /// 获取租赁房源的发布的标题，取交集
        /// </summary>
        /// <param name="LeaId"></param>
        /// <param name="SiteId"></param>
        /// <returns></returns>
        public static DataTable GetHouseLeasePublishImgTitle(long LeaId, long SiteId)
        {
            // Joins published image records with their images for the current customer, lease and
            // site, and leaves out soft-deleted images (RecordStatus 0). DISTINCT collapses
            // repeated publishes of the same URL, title, category and default flag into one row.
            string sql = "select distinct a0.TargetImgUrl as TargetImgUrl,b0.Title as Title,b0.CatalogId as CatalogId,b0.DefImg as DefImg from T_BZ_HouseLeaseImgPublish as a0,T_BZ_HouseLeaseImages as b0 \r\n                           where a0.LeaImgId=b0.LeaImgId and a0.CustId=" + BasePubs.Customer.CustId + " and a0.LeaId=" + LeaId
                        + " and a0.SiteId=" + SiteId + " and b0.RecordStatus<>0";
            ClientDAL.T_ObejctBaseFun baseDA = new ClientDAL.T_ObejctBaseFun();
            DataSet ds = baseDA.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            return dt;
        }

        /// <summary>
        /// 获取房屋买卖房源的发布的标题，取交集
        /// </summary>
        /// <param name="TradeId"></param>
        /// <param name="SiteId"></param>
        /// <returns></returns>
        public static DataTable GetHouseTradePublishImgTitle(long TradeId, long SiteId)
        {
            // The trade version of the published-image join. It returns each distinct target URL
            // with the image's title, category and default flag, and skips images whose
            // RecordStatus is 0.
            string sql = "select distinct a0.TargetImgUrl as TargetImgUrl,b0.Title as Title,b0.CatalogId as CatalogId ,b0.DefImg as DefImg from T_BZ_HouseTradeImgPublish as a0,T_BZ_HouseTradeImages as b0 \r\n                           where a0.TraImgId=b0.TraImgId and a0.CustId=" + BasePubs.Customer.CustId + " and a0.TraId=" + TradeId
                        + " and a0.SiteId=" + SiteId + " and b0.RecordStatus<>0";
            ClientDAL.T_ObejctBaseFun baseDA = new ClientDAL.T_ObejctBaseFun();
            DataSet ds = baseDA.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            return dt;
        }

        /// <summary>
        /// 获取租赁的图片发布记录数
        /// </summary>
        /// <param name="LeaId"></param>
        /// <param name="SiteId"></param>
        /// <returns></returns>
        public static int GetHouseLeasePublishImgCount(long LeaId, long SiteId)
        {
            // Counts by fetching every matching LeaPubId row and returning Rows.Count. Unlike the
            // title query, soft-deleted images are not filtered here.
            string sql = "select LeaPubId from T_BZ_HouseLeaseImgPublish \r\n                           where CustId=" + BasePubs.Customer.CustId + " and LeaId=" + LeaId
                        + " and SiteId=" + SiteId;
            ClientDAL.T_ObejctBaseFun baseDA = new ClientDAL.T_ObejctBaseFun();
            DataSet ds = baseDA.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            return dt.Rows.Count;
        }

        /// <summary>
        /// 获取房屋买卖的图片发布记录数
        /// </summary>
        /// <param name="TraId"></param>
        /// <param name="SiteId"></param>
        /// <returns></returns>
        public static int GetHouseTradePublishImgCount(long TraId, long SiteId)
        {
            // Counts the trade image publish rows for the current customer, trade and site,
            // whatever the image's RecordStatus.
            string sql = "select TraPubImgId from T_BZ_HouseTradeImgPublish \r\n                           where CustId=" + BasePubs.Customer.CustId + " and TraId=" + TraId
                        + " and SiteId=" + SiteId;
            ClientDAL.T_ObejctBaseFun baseDA = new ClientDAL.T_ObejctBaseFun();
            DataSet ds = baseDA.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            return dt.Rows.Count;
        }

        #endregion
        #region 同步房源统计
        /// <summary>
        /// Uploads house statistics and logs the messages of rows the server returns with Obj
        /// false, joined by commas. Nothing is returned, and exceptions are only logged.
        /// </summary>
        public static void SynchHouseStat(Account account, SynchHouseStatEnt[] synchHouseStatEnt)
        {
            try
            {
                // The service address is looked up only when HouseService is still null, so later
                // calls reuse the resolved service.
                if (ClientService.Service.HouseService == null)
                {
                    Service.GetServiceAddressFromMaster(account);
                }
                var oor = ClientService.Service.HouseService.SynchHouseStat(account, synchHouseStatEnt);
                if (oor != null)
                {
                    string errMsg = "";
                    foreach (var row in oor.Items)
                    {
                        if (row != null && row.Obj == false)
                        {
                            // Each failed row adds its message and a comma, so the logged text
                            // ends with a comma.
                            errMsg += row.Message + ",";
                        }
                    }
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        Functions.WriteErrorLog("上传同步房源统计时出错，消息：" + errMsg);
                    }
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
            }


        }
        #endregion
        #region 同步小区
        /// <summary>
        /// Uploads building data the same way as SynchHouseStat. Failed rows are gathered into one
        /// error-log message, and exceptions are logged and swallowed.
        /// </summary>
        public static void SynchBuilding(Account account, SynchBuildingEnt[] synchBuildingEnt)
        {
            try
            {
                if (ClientService.Service.HouseService == null)
                {
                    Service.GetServiceAddressFromMaster(account);
                }
                // A null result from the server is accepted silently; only a non-null result is
                // inspected.
                var oor = ClientService.Service.HouseService.SynchBuilding(account, synchBuildingEnt);
                if (oor != null)
                {
                    string errMsg = "";
                    foreach (var row in oor.Items)
                    {
                        if (row != null && row.Obj == false)
                        {
                            errMsg += row.Message + ",";
                        }
                    }
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        Functions.WriteErrorLog("上传同步小区时出错，消息：" + errMsg);
                    }
                }
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
            }


        }
        #endregion
        #region 删除某个网站的采集房源
        public static void DeleteSynchHouseLease(long CustId, long SiteId, string SiteHouseId)
        {
            // Removes one collected listing from the local table only. Quotes in SiteHouseId are
            // doubled so it stays inside its SQL literal, and a null id matches an empty string.
            string sql = "delete from T_BZ_SiteHouseLease where CustId=" + CustId + " and SiteId=" + SiteId + " and SiteHouseId='" + (SiteHouseId ?? "").Replace("'", "''") + "'";
            ClientDAL.T_ObejctBaseFun Da = new T_ObejctBaseFun();
            Da.ExecSql(sql);
        }
        public static void DeleteSynchHouseTrade(long CustId, long SiteId, string SiteHouseId)
        {
            // Trade version: removes the local T_BZ_SiteHouseTrade row for customer, site and the
            // quote-escaped SiteHouseId, with no server call.
            string sql = "delete from T_BZ_SiteHouseTrade where CustId=" + CustId + " and SiteId=" + SiteId + " and SiteHouseId='" + (SiteHouseId ?? "").Replace("'", "''") + "'";
            ClientDAL.T_ObejctBaseFun Da = new T_ObejctBaseFun();
            Da.ExecSql(sql);
        }
        #endregion
        #region 查看租赁房屋记录
        /// <summary>
        /// Fetches one page of lease records from the server. It returns null when the call throws,
        /// so callers have to check for null.
        /// </summary>
        public static SearchResult<ServerModel.T_BZ_HouseLease> LookHouseLease(Account account, int pageIndex, SearchCondition[] search)
        {
            SearchResult<ServerModel.T_BZ_HouseLease> _result = null;
            try
            {
                if (ClientService.Service.HouseService == null)
                {
                    Service.GetServiceAddressFromMaster(account);
                }
                _result = ClientService.Service.HouseService.LookHouseLease(account, pageIndex, search);
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
            }
            return _result;
        }
        #endregion
        #region 查看房屋买卖记录
        /// <summary>
        /// Fetches one page of trade records. A failure is logged and null is returned instead of
        /// an empty result.
        /// </summary>
        public static SearchResult<ServerModel.T_BZ_HouseTrade> LookHouseTrade(Account account, int pageIndex, SearchCondition[] search)
        {
            SearchResult<ServerModel.T_BZ_HouseTrade> _result = null;
            try
            {
                if (ClientService.Service.HouseService == null)
                {
                    Service.GetServiceAddressFromMaster(account);
                }
                _result = ClientService.Service.HouseService.LookHouseTrade(account, pageIndex, search);
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
            }
            return _result;
        }
        #endregion
        #region 下载更新房源统计
        /// <summary>
        /// 下载更新房源统计
        /// </summary>
        /// <param name="HouseId"></param>
        /// <param name="HouseType"></param>
        public static void DownHouseStat(Account account, long HouseId, int HouseType)
        {
            // Asks the server to update the statistics for one house and kind. Any failure is
            // logged and swallowed.
            try
            {
                if (ClientService.Service.HouseService == null)
                {
                    Service.GetServiceAddressFromMaster(account);
                }
                ClientService.Service.HouseService.DownHouseStat(account, HouseId, HouseType);

            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());

            }
        }
        /// <summary>
        /// Returns the server's answer for one house. A failure also yields false, so callers
        /// cannot tell a failed call from a negative answer.
        /// </summary>
        public static bool SelectThereHouseStat(Account account, long HouseId)
        {
            bool result = false;
            try
            {
                if (ClientService.Service.HouseService == null)
                {
                    Service.GetServiceAddressFromMaster(account);
                }
                result = ClientService.Service.HouseService.SelectThereHouseStat(account, HouseId);

            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());

            }
            return result;
        }

        /// <summary>
        /// Returns the server's count for the account. A failure yields 0, the same value as an
        /// empty answer.
        /// </summary>
        public static int SeleteDownHouseStat(Account account)
        {
            int result = 0;
            try
            {
                if (ClientService.Service.HouseService == null)
                {
                    Service.GetServiceAddressFromMaster(account);
                }
                result = ClientService.Service.HouseService.SeleteDownHouseStat(account);

            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());

            }
            return result;
        }
        #endregion
        #region 房源特色统计
        /// <summary>
        /// Address resolution is triggered by HouseService being null, while the call itself goes
        /// through BaseService. Failures are only logged.
        /// </summary>
        public static void InsertHouseFeatureStat(Account account, ServerModel.T_BZ_FeatureStat[] featureStat)
        {
            try
            {
                if (ClientService.Service.HouseService == null)
                {
                    Service.GetServiceAddressFromMaster(account);
                }
                Service.BaseService.InsertHouseFeatureStat(account, featureStat);

            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());

            }
        }
        #endregion
        #region 下载租赁图片记录
        /// <summary>
        /// Downloads one page of lease image records. It returns null on failure and writes nothing
        /// locally.
        /// </summary>
        public static SearchResult<ServerModel.HouseLeaseImages> DownLeaseImages(Account account, int pageIndex, SearchCondition[] search)
        {
            SearchResult<ServerModel.HouseLeaseImages> _result = null;
            try
            {
                if (ClientService.Service.HouseService == null)
                {
                    Service.GetServiceAddressFromMaster(account);
                }
                _result = ClientService.Service.HouseService.DownLeaseImages(account, pageIndex, search);
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
            }
            return _result;
        }
        #endregion
        #region 下载买卖图片记录
        /// <summary>
        /// Downloads one page of trade image records. Exceptions are logged and turned into a null
        /// return.
        /// </summary>
        public static SearchResult<ServerModel.HouseTradeImages> DownTradeImages(Account account, int pageIndex, SearchCondition[] search)
        {
            SearchResult<ServerModel.HouseTradeImages> _result = null;
            try
            {
                if (ClientService.Service.HouseService == null)
                {
                    Service.GetServiceAddressFromMaster(account);
                }
                _result = ClientService.Service.HouseService.DownTradeImages(account, pageIndex, search);
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
            }
            return _result;
        }
        #endregion
        #region 获取用户的房源和经纪人信息
        /// <summary>
        /// Reads account information through BaseService after the lazy address check. It returns
        /// null when the call throws.
        /// </summary>
        public static RowResult<ServerModel.AccountInfo> GetAccountInfo(Account account)
        {
            RowResult<ServerModel.AccountInfo> _result = null;
            try
            {
                if (ClientService.Service.HouseService == null)
                {
                    Service.GetServiceAddressFromMaster(account);
                }
                _result = ClientService.Service.BaseService.GetAccountInfo(account);
            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());
            }
            return _result;
        }
        #endregion
        #region 留下用户的操作记录
        /// <summary>
        /// Uploads customer operation records through BaseService. Nothing is returned, and
        /// failures only reach the error log.
        /// </summary>
        public static void InsertCustomerOper(Account account, ServerModel.T_BZ_CustomerOper[] customerOper)
        {
            try
            {
                if (ClientService.Service.HouseService == null)
                {
                    Service.GetServiceAddressFromMaster(account);
                }
                Service.BaseService.InsertCustomerOper(account, customerOper);

            }
            catch (Exception e)
            {
                Functions.WriteErrorLog(e.ToString());

            }
        }


        #endregion
    }
}
