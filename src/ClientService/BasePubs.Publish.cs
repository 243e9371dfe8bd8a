/*
 * Pulls house trade and lease records, their publish records and their image records from the
 * remote house service into the local OleDb database for the current customer. Each download reads
 * the newest local timestamp of its table as a watermark, asks the service for rows later than it,
 * maps each server model onto the client model, and upserts it locally by deleting the row with
 * the same id and then adding the new one. The publish and image downloads page through results,
 * with a page count derived from TotalRecordCount and _downDataNum. getTopTradeIds and
 * getTopLeaseIds cache up to 20 recently modified local ids in static fields. The publish
 * downloads come in pairs, one restricted to those ids and one excluding them, while the image
 * downloads take only the excluding form. Failures inside the try blocks are written to the error
 * log and reported through the bool result instead of being thrown.
 */
using ClientDAL;
using ClientModel;
using IServerService;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace ClientService
{
	public static partial class BasePubs
	{
		/// <summary>
		/// Fetches one page of trades modified after the newest local LastModify, upserts them, and
		/// stores the earliest LastModify among them in a per-user global. Returns true once the
		/// whole page is stored. A failed service result, or an exception while storing, gives
		/// false, though rows already written stay written.
		/// </summary>
		public static bool DownHouseTrade2(Account acc)
		{
			bool result = false;
			int num = 1;
			// Default watermark used when the local table has no rows for this customer, so the
			// request then matches every trade after this floor.
			string maxLastModify = "1900-01-01 00:00:00";
			// This query is built and run before the try block, so a failure of the local database
			// here reaches the caller instead of being logged.
			string maxSql = "select Max(LastModify) from T_BZ_HouseTrade where  CustId=" + BasePubs.Customer.CustId;
			DataTable dataTable = DbHelperOleDb.GetDataTable(maxSql);
			// Stays empty until the first downloaded item. If it is still empty after the loop,
			// the page had no items and the global is left untouched.
			string minLastModify = "";
			if (dataTable != null && dataTable.Rows.Count > 0)
			{
				// Max over no rows yields a single null row, whose ToString is empty, so the
				// default watermark is kept.
				string val = dataTable.Rows[0][0].ToString();
				if (!string.IsNullOrEmpty(val))
				{
					maxLastModify = val;
				}
			}
			SearchCondition item = new SearchCondition
			{
				Operator = ConditionOperatorType.GreaterThan,
				PropertyField = "LastModify",
				PropertyValue = maxLastModify
			};
			try
			{
				SearchResult<ServerModel.T_BZ_HouseTrade> searchResult = null;
				// num is the page index and is never advanced, so only page 1 is requested;
				// matching rows beyond that page are not fetched by this method.
				searchResult = Service.HouseService.SelectTopHouseTrade(acc, num, new SearchCondition[]
				{
					item
				});
				if (searchResult.OperResult == OperResultEnum.Sucess)
				{
					// Records the server's total of matching rows, which can be larger than the
					// number of items on this page. A total outside the int range makes int.Parse
					// throw, which the catch turns into false.
					BasePubs.tradeHouseTotal = int.Parse(searchResult.TotalRecordCount.ToString());
					foreach (ServerModel.T_BZ_HouseTrade t_BZ_HouseTrade in searchResult.Items)
					{
						ClientModel.T_BZ_HouseTrade t_BZ_HouseTrade2 = new ClientModel.T_BZ_HouseTrade();
						t_BZ_HouseTrade2.Area = t_BZ_HouseTrade.Area;
						t_BZ_HouseTrade2.BirthYear = t_BZ_HouseTrade.BirthYear;
						t_BZ_HouseTrade2.BuildingId = t_BZ_HouseTrade.BuildingId;
						t_BZ_HouseTrade2.BuildingName = t_BZ_HouseTrade.BuildingName;
						t_BZ_HouseTrade2.Cookroom = t_BZ_HouseTrade.Cookroom;
						t_BZ_HouseTrade2.CreateTime = t_BZ_HouseTrade.CreateTime;
						t_BZ_HouseTrade2.CustId = t_BZ_HouseTrade.CustId;
						t_BZ_HouseTrade2.Deck = t_BZ_HouseTrade.Deck;
						t_BZ_HouseTrade2.Direction = t_BZ_HouseTrade.Direction;
						t_BZ_HouseTrade2.Floor = t_BZ_HouseTrade.Floor;
						t_BZ_HouseTrade2.FloorCount = t_BZ_HouseTrade.FloorCount;
						t_BZ_HouseTrade2.HollCount = t_BZ_HouseTrade.HollCount;
						t_BZ_HouseTrade2.HouKind = t_BZ_HouseTrade.HouKind;
						t_BZ_HouseTrade2.HouseCommend = t_BZ_HouseTrade.HouseCommend;
						// The server DateTime is kept as text with millisecond precision, and the
						// min tracking below parses this same text back.
						t_BZ_HouseTrade2.LastModify = t_BZ_HouseTrade.LastModify.ToString("yyyy-MM-dd HH:mm:ss.fff");
						t_BZ_HouseTrade2.TraId = t_BZ_HouseTrade.TraId;
						t_BZ_HouseTrade2.LooCount = t_BZ_HouseTrade.LooCount;
						t_BZ_HouseTrade2.Price = t_BZ_HouseTrade.Price;
						t_BZ_HouseTrade2.RecordStatus = t_BZ_HouseTrade.RecordStatus;
						t_BZ_HouseTrade2.Remark = t_BZ_HouseTrade.Remark;
						t_BZ_HouseTrade2.RoomCount = t_BZ_HouseTrade.RoomCount;
						t_BZ_HouseTrade2.Terrace = t_BZ_HouseTrade.Terrace;
						// Keeps the earliest LastModify seen so far. For example, items at 10:05
						// and then 10:01 leave minLastModify at 10:01.
						if ((minLastModify ?? "") == "")
						{
							minLastModify = t_BZ_HouseTrade2.LastModify;
						}
						else if (DateTime.Parse(minLastModify) > DateTime.Parse(t_BZ_HouseTrade2.LastModify))
						{
							minLastModify = t_BZ_HouseTrade2.LastModify;
						}
						// Null text fields from the server are stored as empty strings, here and
						// for HouseFixings, HouseFeatures and TraNo below.
						if (t_BZ_HouseTrade.CooperationContent == null)
						{
							t_BZ_HouseTrade2.CooperationContent = "";
						}
						else
						{
							t_BZ_HouseTrade2.CooperationContent = t_BZ_HouseTrade.CooperationContent;
						}
						t_BZ_HouseTrade2.CooperationType = t_BZ_HouseTrade.CooperationType;
						if (t_BZ_HouseTrade.HouseFixings == null)
						{
							t_BZ_HouseTrade2.HouseFixings = "";
						}
						else
						{
							t_BZ_HouseTrade2.HouseFixings = t_BZ_HouseTrade.HouseFixings;
						}
						if (t_BZ_HouseTrade.HouseFeatures == null)
						{
							t_BZ_HouseTrade2.HouseFeatures = "";
						}
						else
						{
							t_BZ_HouseTrade2.HouseFeatures = t_BZ_HouseTrade.HouseFeatures;
						}
						if (t_BZ_HouseTrade.TraNo == null)
						{
							t_BZ_HouseTrade2.TraNo = "";
						}
						else
						{
							t_BZ_HouseTrade2.TraNo = t_BZ_HouseTrade.TraNo;
						}
						// Deleting by TraId before Add acts as an upsert, so a trade downloaded
						// again replaces its local copy instead of duplicating it.
						ClientDAL.T_BZ_HouseTrade t_BZ_HouseTrade3 = new ClientDAL.T_BZ_HouseTrade();
						t_BZ_HouseTrade3.Delete(t_BZ_HouseTrade2.TraId);
						t_BZ_HouseTrade3.Add(t_BZ_HouseTrade2);
					}
					// Reached only after every item is stored. An exception in the loop skips this
					// line and the method returns false.
					result = true;
					if (!string.IsNullOrEmpty(minLastModify))
					{
						// The key joins the logged-in user name with a fixed suffix, so each user
						// keeps a separate value.
						string globolKey = BasePubs.Customer.UserName + "HouseTradeTime";
						BasePubs.SetGlobol(globolKey, minLastModify);
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				PubFunction.Functions.WriteErrorLog(ex.ToString());
			}
			return result;
		}

		/// <summary>
		/// Lease counterpart of DownHouseTrade2. It uses the same single-page, watermark and upsert
		/// flow, keyed by LeaId, adds the lease-only fields Bail, LeasePayway, LeaseWay and UnitId,
		/// and writes the global under the HouseLeaseTime suffix.
		/// </summary>
		public static bool DownHouseLease2(Account acc)
		{
			bool result = false;
			int num = 1;
			string maxLastModify = "1900-01-01 00:00:00";
			// As in the trade version, this local query runs outside the try block, so its failure
			// propagates to the caller.
			string maxSql = "select Max(LastModify) from T_BZ_HouseLease where  CustId=" + BasePubs.Customer.CustId;
			string minLastModify = "";
			DataTable dataTable = DbHelperOleDb.GetDataTable(maxSql);
			if (dataTable != null && dataTable.Rows.Count > 0)
			{
				string val = dataTable.Rows[0][0].ToString();
				if (!string.IsNullOrEmpty(val))
				{
					maxLastModify = val;
				}
			}
			SearchCondition item = new SearchCondition
			{
				Operator = ConditionOperatorType.GreaterThan,
				PropertyField = "LastModify",
				PropertyValue = maxLastModify
			};
			try
			{
				SearchResult<ServerModel.T_BZ_HouseLease> searchResult = null;
				searchResult = Service.HouseService.SelectTopHouseLease(acc, num, new SearchCondition[]
				{
					item
				});
				if (searchResult.OperResult == OperResultEnum.Sucess)
				{
					BasePubs.leaseHouseTotal = int.Parse(searchResult.TotalRecordCount.ToString());
					foreach (ServerModel.T_BZ_HouseLease t_BZ_HouseLease in searchResult.Items)
					{
						ClientModel.T_BZ_HouseLease t_BZ_HouseLease2 = new ClientModel.T_BZ_HouseLease();
						t_BZ_HouseLease2.Area = t_BZ_HouseLease.Area;
						t_BZ_HouseLease2.Bail = t_BZ_HouseLease.Bail;
						t_BZ_HouseLease2.BirthYear = t_BZ_HouseLease.BirthYear;
						t_BZ_HouseLease2.BuildingId = t_BZ_HouseLease.BuildingId;
						t_BZ_HouseLease2.BuildingName = t_BZ_HouseLease.BuildingName;
						t_BZ_HouseLease2.Cookroom = t_BZ_HouseLease.Cookroom;
						t_BZ_HouseLease2.CreateTime = t_BZ_HouseLease.CreateTime;
						t_BZ_HouseLease2.CustId = t_BZ_HouseLease.CustId;
						t_BZ_HouseLease2.Deck = t_BZ_HouseLease.Deck;
						t_BZ_HouseLease2.Direction = t_BZ_HouseLease.Direction;
						t_BZ_HouseLease2.Floor = t_BZ_HouseLease.Floor;
						t_BZ_HouseLease2.FloorCount = t_BZ_HouseLease.FloorCount;
						t_BZ_HouseLease2.HollCount = t_BZ_HouseLease.HollCount;
						t_BZ_HouseLease2.HouKind = t_BZ_HouseLease.HouKind;
						t_BZ_HouseLease2.HouseCommend = t_BZ_HouseLease.HouseCommend;
						if (t_BZ_HouseLease.HouseFixings == null)
						{
							t_BZ_HouseLease2.HouseFixings = "";
						}
						else
						{
							t_BZ_HouseLease2.HouseFixings = t_BZ_HouseLease.HouseFixings;
						}
						t_BZ_HouseLease2.LastModify = t_BZ_HouseLease.LastModify.ToString("yyyy-MM-dd HH:mm:ss.fff");
						t_BZ_HouseLease2.LeaId = t_BZ_HouseLease.LeaId;
						t_BZ_HouseLease2.LeasePayway = t_BZ_HouseLease.LeasePayway;
						t_BZ_HouseLease2.LeaseWay = t_BZ_HouseLease.LeaseWay;
						t_BZ_HouseLease2.LooCount = t_BZ_HouseLease.LooCount;
						t_BZ_HouseLease2.Price = t_BZ_HouseLease.Price;
						t_BZ_HouseLease2.RecordStatus = t_BZ_HouseLease.RecordStatus;
						t_BZ_HouseLease2.Remark = t_BZ_HouseLease.Remark;
						t_BZ_HouseLease2.RoomCount = t_BZ_HouseLease.RoomCount;
						t_BZ_HouseLease2.Terrace = t_BZ_HouseLease.Terrace;
						// Same earliest-LastModify tracking as the trade download, feeding the
						// global written after the loop.
						if ((minLastModify ?? "") == "")
						{
							minLastModify = t_BZ_HouseLease2.LastModify;
						}
						else if (DateTime.Parse(minLastModify) > DateTime.Parse(t_BZ_HouseLease2.LastModify))
						{
							minLastModify = t_BZ_HouseLease2.LastModify;
						}
						if (t_BZ_HouseLease.CooperationContent == null)
						{
							t_BZ_HouseLease2.CooperationContent = "";
						}
						else
						{
							t_BZ_HouseLease2.CooperationContent = t_BZ_HouseLease.CooperationContent;
						}
						t_BZ_HouseLease2.CooperationType = t_BZ_HouseLease.CooperationType;
						if (t_BZ_HouseLease.HouseFeatures == null)
						{
							t_BZ_HouseLease2.HouseFeatures = "";
						}
						else
						{
							t_BZ_HouseLease2.HouseFeatures = t_BZ_HouseLease.HouseFeatures;
						}
						if (t_BZ_HouseLease.LeaNo == null)
						{
							t_BZ_HouseLease2.LeaNo = "";
						}
						else
						{
							t_BZ_HouseLease2.LeaNo = t_BZ_HouseLease.LeaNo;
						}
						t_BZ_HouseLease2.UnitId = t_BZ_HouseLease.UnitId;
						ClientDAL.T_BZ_HouseLease t_BZ_HouseLease3 = new ClientDAL.T_BZ_HouseLease();
						// Upsert by LeaId: any local copy is deleted, then the downloaded one is
						// inserted.
						t_BZ_HouseLease3.Delete(t_BZ_HouseLease2.LeaId);
						t_BZ_HouseLease3.Add(t_BZ_HouseLease2);
					}
					result = true;
					if (!string.IsNullOrEmpty(minLastModify))
					{
						string globolKey = BasePubs.Customer.UserName + "HouseLeaseTime";
						BasePubs.SetGlobol(globolKey, minLastModify);
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				PubFunction.Functions.WriteErrorLog(ex.ToString());
			}
			return result;
		}

		/// <summary>
		/// Downloads publish records for trades outside the cached recent set, page by page. The
		/// LastPubTime watermark comes from local publish rows of those same trades. Returns true
		/// as soon as any page succeeds, and that value survives a later exception, because the
		/// catch falls through to return the current result.
		/// </summary>
		public static bool DownHouseTradePublish(Account acc)
		{
			bool result = false;
			try
			{
				string maxPubTime = "1900-01-01 00:00:00";
				int num = 1;
				long num2 = 1L;
				// A comma-separated list of up to 20 recent local TraIds, or empty. It drives both
				// the local MAX query and the NotIn condition, so the watermark and the request
				// cover the same set of trades.
				string text4 = BasePubs.getTopTradeIds();
				string text = string.Empty;
				if (!string.IsNullOrEmpty(text4))
				{
					text = "select Max(LastPubTime) from T_BZ_HouseTradePublish where CustId=" + BasePubs.CustId + " and TraId not in (" + text4 + ")";
				}
				else
				{
					text = "select Max(LastPubTime) from T_BZ_HouseTradePublish where CustId=" + BasePubs.CustId;
				}
				DataTable dataTable = DbHelperOleDb.GetDataTable(text ?? "");
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					string text3 = dataTable.Rows[0][0].ToString();
					if (!string.IsNullOrEmpty(text3))
					{
						maxPubTime = text3;
					}
				}
				// The conditions are built once before the loop, so every page is requested
				// against the same filter, even though rows stored from earlier pages would raise
				// the local watermark.
				List<SearchCondition> conditions = new List<SearchCondition>
				{
					new SearchCondition
					{
						Operator = ConditionOperatorType.GreaterThan,
						PropertyField = "LastPubTime",
						PropertyValue = maxPubTime
					}
				};
				if (!string.IsNullOrEmpty(text4))
				{
					conditions.Add(new SearchCondition
					{
						Operator = ConditionOperatorType.NotIn,
						PropertyField = "TraId",
						PropertyValue = text4
					});
				}
				SearchResult<ServerModel.T_BZ_HouseTradePublish> searchResult = null;
				// num2 counts the pages still to fetch. It starts at 1 so the loop runs once for
				// page 1. The post-decrement leaves it at 0, and a successful first page then
				// replaces it with the real remainder, so a failed first page ends the loop with
				// false.
				while (num2-- > 0L)
				{
					// If a page after the first fails, num is not advanced, so the next pass
					// requests the same page again while num2 keeps shrinking.
					searchResult = Service.HouseService.SelectHouseTradePublish(acc, num, conditions.ToArray());
					if (searchResult.OperResult == OperResultEnum.Sucess)
					{
						if (num == 1)
						{
							// The page count is the ceiling of TotalRecordCount / _downDataNum.
							// With 45 records and 20 per page, 45 % 20 = 5, so the count is 45 /
							// 20 + 1 = 3. After subtracting the page just fetched, num2 = 2, and
							// the loop fetches pages 2 and 3.
							num2 = ((searchResult.TotalRecordCount % BasePubs._downDataNum == 0L) ? (searchResult.TotalRecordCount / BasePubs._downDataNum) : (searchResult.TotalRecordCount / BasePubs._downDataNum + 1L));
							// With zero records the ceiling is 0 and the else branch makes num2
							// -1, which also ends the loop. A single page maps straight to 0.
							if (num2 == 1L)
							{
								num2 = 0L;
							}
							else
							{
								num2 -= 1L;
							}
						}
						foreach (ServerModel.T_BZ_HouseTradePublish t_BZ_HouseTradePublish in searchResult.Items)
						{
							ClientModel.T_BZ_HouseTradePublish t_BZ_HouseTradePublish2 = new ClientModel.T_BZ_HouseTradePublish();
							t_BZ_HouseTradePublish2.CustId = t_BZ_HouseTradePublish.CustId;
							t_BZ_HouseTradePublish2.LastPubTime = t_BZ_HouseTradePublish.LastPubTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
							t_BZ_HouseTradePublish2.SiteId = t_BZ_HouseTradePublish.SiteId;
							t_BZ_HouseTradePublish2.TargetId = t_BZ_HouseTradePublish.TargetId;
							t_BZ_HouseTradePublish2.TraId = t_BZ_HouseTradePublish.TraId;
							t_BZ_HouseTradePublish2.TraPubId = t_BZ_HouseTradePublish.TraPubId;
							ClientDAL.T_BZ_HouseTradePublish t_BZ_HouseTradePublish3 = new ClientDAL.T_BZ_HouseTradePublish();
							// Upsert by TraPubId. A value that Convert.ToInt32 cannot turn into an
							// int throws, and the catch ends the whole download.
							t_BZ_HouseTradePublish3.Delete(Convert.ToInt32(t_BZ_HouseTradePublish2.TraPubId));
							t_BZ_HouseTradePublish3.Add(t_BZ_HouseTradePublish2);
						}
						num++;
						result = true;
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				PubFunction.Functions.WriteErrorLog(ex.ToString());
			}
			return result;
		}

		/// <summary>
		/// Lease counterpart of DownHouseTradePublish, using LeaId and the cached recent lease ids.
		/// In addition, it stops as soon as a successful page comes back empty.
		/// </summary>
		public static bool DownHouseLeasePublish(Account acc)
		{
			bool result = false;
			string maxPubTime = "1900-01-01 00:00:00";
			try
			{
				int num = 1;
				long num2 = 1L;
				string text = string.Empty;
				string text2 = BasePubs.getTopLeaseIds();
				if (!string.IsNullOrEmpty(text2))
				{
					text = "select Max(LastPubTime) from T_BZ_HouseLeasePublish where CustId=" + BasePubs.CustId + " and LeaId not in (" + text2 + ")";
				}
				else
				{
					text = "select Max(LastPubTime) from T_BZ_HouseLeasePublish where CustId=" + BasePubs.CustId;
				}
				DataTable dataTable = DbHelperOleDb.GetDataTable(text ?? "");
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					string text3 = dataTable.Rows[0][0].ToString();
					if (!string.IsNullOrEmpty(text3))
					{
						maxPubTime = text3;
					}
				}
				List<SearchCondition> conditions = new List<SearchCondition>
				{
					new SearchCondition
					{
						Operator = ConditionOperatorType.GreaterThan,
						PropertyField = "LastPubTime",
						PropertyValue = maxPubTime
					}
				};
				if (!string.IsNullOrEmpty(text2))
				{
					conditions.Add(new SearchCondition
					{
						Operator = ConditionOperatorType.NotIn,
						PropertyField = "LeaId",
						PropertyValue = text2
					});
				}
				SearchResult<ServerModel.T_BZ_HouseLeasePublish> searchResult = null;
				while (num2-- > 0L)
				{
					searchResult = Service.HouseService.SelectHouseLeasePublish(acc, num, conditions.ToArray());
					if (searchResult.OperResult == OperResultEnum.Sucess)
					{
						// An empty successful page ends the loop before result is set. Zero
						// matches therefore return false here, whereas the trade version returns
						// true.
						if (searchResult.Items.Count < 1)
						{
							break;
						}
						if (num == 1)
						{
							num2 = ((searchResult.TotalRecordCount % BasePubs._downDataNum == 0L) ? (searchResult.TotalRecordCount / BasePubs._downDataNum) : (searchResult.TotalRecordCount / BasePubs._downDataNum + 1L));
							if (num2 == 1L)
							{
								num2 = 0L;
							}
							else
							{
								num2 -= 1L;
							}
						}
						foreach (ServerModel.T_BZ_HouseLeasePublish t_BZ_HouseLeasePublish in searchResult.Items)
						{
							ClientModel.T_BZ_HouseLeasePublish t_BZ_HouseLeasePublish2 = new ClientModel.T_BZ_HouseLeasePublish();
							t_BZ_HouseLeasePublish2.CustId = t_BZ_HouseLeasePublish.CustId;
							t_BZ_HouseLeasePublish2.LastPubTime = t_BZ_HouseLeasePublish.LastPubTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
							t_BZ_HouseLeasePublish2.SiteId = t_BZ_HouseLeasePublish.SiteId;
							t_BZ_HouseLeasePublish2.TargetId = t_BZ_HouseLeasePublish.TargetId;
							t_BZ_HouseLeasePublish2.LeaId = t_BZ_HouseLeasePublish.LeaId;
							t_BZ_HouseLeasePublish2.LeaPubId = t_BZ_HouseLeasePublish.LeaPubId;
							ClientDAL.T_BZ_HouseLeasePublish t_BZ_HouseLeasePublish3 = new ClientDAL.T_BZ_HouseLeasePublish();
							t_BZ_HouseLeasePublish3.Delete(Convert.ToInt32(t_BZ_HouseLeasePublish2.LeaPubId));
							t_BZ_HouseLeasePublish3.Add(t_BZ_HouseLeasePublish2);
						}
						num++;
						result = true;
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				PubFunction.Functions.WriteErrorLog(ex.ToString());
			}
			return result;
		}

		/// <summary>
		/// Returns the cached comma-separated list of up to 20 LeaIds most recently modified
		/// locally, building it on first use. Only a non-empty list stays cached; an empty one is
		/// queried again on the next call. Nothing in these methods resets a filled list, so later
		/// local changes do not alter it.
		/// </summary>
		private static string getTopLeaseIds()
		{
			if (string.IsNullOrEmpty(BasePubs.topLeaseIds))
			{
				string text = string.Empty;
				DataTable dataTable = DbHelperOleDb.GetDataTable("select top 20 LeaId from T_BZ_HouseLease where CustId=" + BasePubs.CustId + " order by LastModify desc");
				if (dataTable != null)
				{
					foreach (DataRow dataRow in dataTable.Rows)
					{
						long num = 0L;
						// string.Concat turns a DBNull or null value into an empty string.
						// TryParse then fails and the id stays 0, so it is skipped like any
						// non-positive id.
						long.TryParse(string.Concat(dataRow["LeaId"]), out num);
						if (num > 0L)
						{
							// For example, ids 15 and 9 build "15,9,", and the trim below gives
							// "15,9", ready for an in (...) list.
							text += string.Format("{0},", num);
						}
					}
					if (text.EndsWith(","))
					{
						text = text.Substring(0, text.LastIndexOf(","));
					}
				}
				BasePubs.topLeaseIds = text;
			}
			return BasePubs.topLeaseIds;
		}

		/// <summary>
		/// Trade counterpart of getTopLeaseIds. It caches recent TraIds in topTradeIds under the
		/// same rules.
		/// </summary>
		private static string getTopTradeIds()
		{
			if (string.IsNullOrEmpty(BasePubs.topTradeIds))
			{
				string text = string.Empty;
				DataTable dataTable = DbHelperOleDb.GetDataTable("select top 20 TraId from T_BZ_HouseTrade where CustId=" + BasePubs.CustId + " order by LastModify desc");
				if (dataTable != null)
				{
					foreach (DataRow dataRow in dataTable.Rows)
					{
						long num = 0L;
						long.TryParse(string.Concat(dataRow["TraId"]), out num);
						if (num > 0L)
						{
							text += string.Format("{0},", num);
						}
					}
					if (text.EndsWith(","))
					{
						text = text.Substring(0, text.LastIndexOf(","));
					}
				}
				BasePubs.topTradeIds = text;
			}
			return BasePubs.topTradeIds;
		}

		/// <summary>
		/// Complement of DownHouseTradePublish. It downloads publish records only for the cached
		/// recent trades through SelectTopHouseTradePublish, with a watermark taken from local
		/// publish rows of those trades. With no cached ids, both the watermark and the request
		/// cover all of the customer's trades.
		/// </summary>
		public static bool DownHouseTradePublishe2(Account acc)
		{
			bool result = false;
			int num = 1;
			long num2 = 1L;
			string maxPubTime = "1900-01-01 00:00:00";
			string text = BasePubs.getTopTradeIds();
			string text2 = string.Empty;
			if (!string.IsNullOrEmpty(text))
			{
				// Uses Customer.CustId instead of CustId. It runs before the try block, so a
				// failure of the local query propagates.
				text2 = "select Max(LastPubTime) from T_BZ_HouseTradePublish where CustId=" + BasePubs.Customer.CustId + " and TraId in (" + text + ")";
			}
			else
			{
				text2 = "select Max(LastPubTime) from T_BZ_HouseTradePublish where CustId=" + BasePubs.Customer.CustId;
			}
			DataTable dataTable = DbHelperOleDb.GetDataTable(text2);
			if (dataTable != null && dataTable.Rows.Count > 0)
			{
				string text3 = dataTable.Rows[0][0].ToString();
				if (!string.IsNullOrEmpty(text3))
				{
					maxPubTime = text3;
				}
			}
			List<SearchCondition> list = new List<SearchCondition>();
			SearchCondition item = new SearchCondition
			{
				Operator = ConditionOperatorType.GreaterThan,
				PropertyField = "LastPubTime",
				PropertyValue = maxPubTime
			};
			list.Add(item);
			if (!string.IsNullOrEmpty(text))
			{
				// In keeps the request to the same ids the watermark was computed over.
				list.Add(new SearchCondition
				{
					Operator = ConditionOperatorType.In,
					PropertyField = "TraId",
					PropertyValue = text
				});
			}
			try
			{
				SearchResult<ServerModel.T_BZ_HouseTradePublish> searchResult = null;
				// Same paging scheme as DownHouseTradePublish: the first successful page sets the
				// remaining count from TotalRecordCount and _downDataNum.
				while (num2-- > 0L)
				{
					searchResult = Service.HouseService.SelectTopHouseTradePublish(acc, num, list.ToArray());
					if (searchResult.OperResult == OperResultEnum.Sucess)
					{
						if (num == 1)
						{
							num2 = ((searchResult.TotalRecordCount % BasePubs._downDataNum == 0L) ? (searchResult.TotalRecordCount / BasePubs._downDataNum) : (searchResult.TotalRecordCount / BasePubs._downDataNum + 1L));
							if (num2 == 1L)
							{
								num2 = 0L;
							}
							else
							{
								num2 -= 1L;
							}
						}
						foreach (ServerModel.T_BZ_HouseTradePublish t_BZ_HouseTradePublish in searchResult.Items)
						{
							ClientModel.T_BZ_HouseTradePublish t_BZ_HouseTradePublish2 = new ClientModel.T_BZ_HouseTradePublish();
							t_BZ_HouseTradePublish2.CustId = t_BZ_HouseTradePublish.CustId;
							t_BZ_HouseTradePublish2.LastPubTime = t_BZ_HouseTradePublish.LastPubTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
							t_BZ_HouseTradePublish2.SiteId = t_BZ_HouseTradePublish.SiteId;
							t_BZ_HouseTradePublish2.TargetId = t_BZ_HouseTradePublish.TargetId;
							t_BZ_HouseTradePublish2.TraId = t_BZ_HouseTradePublish.TraId;
							t_BZ_HouseTradePublish2.TraPubId = t_BZ_HouseTradePublish.TraPubId;
							ClientDAL.T_BZ_HouseTradePublish t_BZ_HouseTradePublish3 = new ClientDAL.T_BZ_HouseTradePublish();
							t_BZ_HouseTradePublish3.Delete(Convert.ToInt32(t_BZ_HouseTradePublish2.TraPubId));
							t_BZ_HouseTradePublish3.Add(t_BZ_HouseTradePublish2);
						}
						num++;
						result = true;
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				PubFunction.Functions.WriteErrorLog(ex.ToString());
			}
			return result;
		}

		/// <summary>
		/// Lease counterpart of DownHouseTradePublishe2, restricted to the cached recent LeaIds
		/// through an In condition. Unlike DownHouseLeasePublish, it has no early exit on an empty
		/// page.
		/// </summary>
		public static bool DownHouseLeasePublishe2(Account acc)
		{
			bool result = false;
			int num = 1;
			long num2 = 1L;
			string maxPubTime = "1900-01-01 00:00:00";
			string text = string.Empty;
			string text2 = BasePubs.getTopLeaseIds();
			if (!string.IsNullOrEmpty(text2))
			{
				text = "select Max(LastPubTime) from T_BZ_HouseLeasePublish where CustId=" + BasePubs.Customer.CustId + " and LeaId in (" + text2 + ")";
			}
			else
			{
				text = "select Max(LastPubTime) from T_BZ_HouseLeasePublish where CustId=" + BasePubs.Customer.CustId;
			}
			DataTable dataTable = DbHelperOleDb.GetDataTable(text);
			if (dataTable != null && dataTable.Rows.Count > 0)
			{
				string text3 = dataTable.Rows[0][0].ToString();
				if (!string.IsNullOrEmpty(text3))
				{
					maxPubTime = text3;
				}
			}
			List<SearchCondition> list = new List<SearchCondition>();
			SearchCondition item = new SearchCondition
			{
				Operator = ConditionOperatorType.GreaterThan,
				PropertyField = "LastPubTime",
				PropertyValue = maxPubTime
			};
			list.Add(item);
			if (!string.IsNullOrEmpty(text2))
			{
				list.Add(new SearchCondition
				{
					Operator = ConditionOperatorType.In,
					PropertyField = "LeaId",
					PropertyValue = text2
				});
			}
			try
			{
				SearchResult<ServerModel.T_BZ_HouseLeasePublish> searchResult = null;
				while (num2-- > 0L)
				{
					searchResult = Service.HouseService.SelectTopHouseLeasePublish(acc, num, list.ToArray());
					if (searchResult.OperResult == OperResultEnum.Sucess)
					{
						if (num == 1)
						{
							num2 = ((searchResult.TotalRecordCount % BasePubs._downDataNum == 0L) ? (searchResult.TotalRecordCount / BasePubs._downDataNum) : (searchResult.TotalRecordCount / BasePubs._downDataNum + 1L));
							if (num2 == 1L)
							{
								num2 = 0L;
							}
							else
							{
								num2 -= 1L;
							}
						}
						foreach (ServerModel.T_BZ_HouseLeasePublish t_BZ_HouseLeasePublish in searchResult.Items)
						{
							ClientModel.T_BZ_HouseLeasePublish t_BZ_HouseLeasePublish2 = new ClientModel.T_BZ_HouseLeasePublish();
							t_BZ_HouseLeasePublish2.CustId = t_BZ_HouseLeasePublish.CustId;
							t_BZ_HouseLeasePublish2.LastPubTime = t_BZ_HouseLeasePublish.LastPubTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
							t_BZ_HouseLeasePublish2.SiteId = t_BZ_HouseLeasePublish.SiteId;
							t_BZ_HouseLeasePublish2.TargetId = t_BZ_HouseLeasePublish.TargetId;
							t_BZ_HouseLeasePublish2.LeaId = t_BZ_HouseLeasePublish.LeaId;
							t_BZ_HouseLeasePublish2.LeaPubId = t_BZ_HouseLeasePublish.LeaPubId;
							ClientDAL.T_BZ_HouseLeasePublish t_BZ_HouseLeasePublish3 = new ClientDAL.T_BZ_HouseLeasePublish();
							// Upsert by LeaPubId, with the same Convert.ToInt32 failure path as
							// the other publish downloads.
							t_BZ_HouseLeasePublish3.Delete(Convert.ToInt32(t_BZ_HouseLeasePublish2.LeaPubId));
							t_BZ_HouseLeasePublish3.Add(t_BZ_HouseLeasePublish2);
						}
						num++;
						result = true;
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				PubFunction.Functions.WriteErrorLog(ex.ToString());
			}
			return result;
		}

		/// <summary>
		/// Downloads image records for trades outside the cached recent set. The watermark is the
		/// newest local CreateTime of those images, and the paging works like the publish
		/// downloads.
		/// </summary>
		public static bool DownHouseTradeImgInfo(Account acc)
		{
			bool result = false;
			string maxCreateTime = "1900-01-01 00:00:00";
			try
			{
				string text = BasePubs.getTopTradeIds();
				string text2 = string.Empty;
				if (!string.IsNullOrEmpty(text))
				{
					text2 = "select Max(CreateTime) from T_BZ_HouseTradeImages where CustId=" + BasePubs.CustId + " and TraId not in (" + text + ")";
				}
				else
				{
					text2 = "select Max(CreateTime) from T_BZ_HouseTradeImages where CustId=" + BasePubs.CustId;
				}
				DataTable dataTable = DbHelperOleDb.GetDataTable(text2 ?? "");
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					string text3 = dataTable.Rows[0][0].ToString();
					if (!string.IsNullOrEmpty(text3))
					{
						maxCreateTime = text3;
					}
				}
				int pageIndex = 1;
				long num = 1L;
				List<SearchCondition> conditions = new List<SearchCondition>
				{
					new SearchCondition
					{
						Operator = ConditionOperatorType.GreaterThan,
						PropertyField = "CreateTime",
						PropertyValue = maxCreateTime
					}
				};
				if (!string.IsNullOrEmpty(text))
				{
					conditions.Add(new SearchCondition
					{
						Operator = ConditionOperatorType.NotIn,
						PropertyField = "TraId",
						PropertyValue = text
					});
				}
				SearchResult<ServerModel.T_BZ_HouseTradeImages> searchResult = null;
				// num counts the remaining pages and pageIndex is the page requested. For example,
				// 40 images at 20 per page divide evenly into 2 pages, leaving num = 1 for one
				// more pass that fetches page 2.
				while (num-- > 0L)
				{
					searchResult = Service.HouseService.SelectHouseTradeImgInfo(acc, pageIndex, conditions.ToArray());
					if (searchResult.OperResult == OperResultEnum.Sucess)
					{
						if (pageIndex == 1)
						{
							num = ((searchResult.TotalRecordCount % BasePubs._downDataNum == 0L) ? (searchResult.TotalRecordCount / BasePubs._downDataNum) : (searchResult.TotalRecordCount / BasePubs._downDataNum + 1L));
							if (num == 1L)
							{
								num = 0L;
							}
							else
							{
								num -= 1L;
							}
						}
						foreach (ServerModel.T_BZ_HouseTradeImages t_BZ_HouseTradeImages in searchResult.Items)
						{
							ClientModel.T_BZ_HouseTradeImages t_BZ_HouseTradeImages2 = new ClientModel.T_BZ_HouseTradeImages();
							// CatalogId and RecordStatus are cast to the int and long types of the
							// client model.
							t_BZ_HouseTradeImages2.CatalogId = (int)t_BZ_HouseTradeImages.CatalogId;
							t_BZ_HouseTradeImages2.CreateTime = t_BZ_HouseTradeImages.CreateTime;
							t_BZ_HouseTradeImages2.CustId = t_BZ_HouseTradeImages.CustId;
							t_BZ_HouseTradeImages2.FileName = t_BZ_HouseTradeImages.FileName;
							t_BZ_HouseTradeImages2.IP = t_BZ_HouseTradeImages.IP;
							t_BZ_HouseTradeImages2.Path = t_BZ_HouseTradeImages.Path;
							t_BZ_HouseTradeImages2.RecordStatus = (long)t_BZ_HouseTradeImages.RecordStatus;
							t_BZ_HouseTradeImages2.Size = t_BZ_HouseTradeImages.Size;
							t_BZ_HouseTradeImages2.Title = t_BZ_HouseTradeImages.Title;
							t_BZ_HouseTradeImages2.TraId = t_BZ_HouseTradeImages.TraId;
							t_BZ_HouseTradeImages2.TraImgId = t_BZ_HouseTradeImages.TraImgId;
							ClientDAL.T_BZ_HouseTradeImages t_BZ_HouseTradeImages3 = new ClientDAL.T_BZ_HouseTradeImages();
							// Upsert by TraImgId. A value that Convert.ToInt32 cannot handle
							// throws, and the catch stops the download, returning true if an
							// earlier page was already stored.
							t_BZ_HouseTradeImages3.Delete(Convert.ToInt32(t_BZ_HouseTradeImages2.TraImgId));
							t_BZ_HouseTradeImages3.Add(t_BZ_HouseTradeImages2);
						}
						pageIndex++;
						result = true;
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				PubFunction.Functions.WriteErrorLog(ex.ToString());
			}
			return result;
		}

		/// <summary>
		/// Lease counterpart of DownHouseTradeImgInfo. It excludes the cached recent LeaIds and
		/// upserts by LeaImgId.
		/// </summary>
		public static bool DownHouseLeaseImgInfo(Account acc)
		{
			bool result = false;
			string maxCreateTime = "1900-01-01 00:00:00";
			try
			{
				string text = BasePubs.getTopLeaseIds();
				string text2 = string.Empty;
				if (!string.IsNullOrEmpty(text))
				{
					// The watermark query and the NotIn condition use the same id list, so both
					// describe the same set of leases.
					text2 = "select Max(CreateTime) from T_BZ_HouseLeaseImages where CustId=" + BasePubs.CustId + " and LeaId not in (" + text + ")";
				}
				else
				{
					text2 = "select Max(CreateTime) from T_BZ_HouseLeaseImages where CustId=" + BasePubs.CustId;
				}
				DataTable dataTable = DbHelperOleDb.GetDataTable(text2 ?? "");
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					string text3 = dataTable.Rows[0][0].ToString();
					if (!string.IsNullOrEmpty(text3))
					{
						maxCreateTime = text3;
					}
				}
				int pageIndex = 1;
				long num = 1L;
				List<SearchCondition> conditions = new List<SearchCondition>
				{
					new SearchCondition
					{
						Operator = ConditionOperatorType.GreaterThan,
						PropertyField = "CreateTime",
						PropertyValue = maxCreateTime
					}
				};
				if (!string.IsNullOrEmpty(text))
				{
					conditions.Add(new SearchCondition
					{
						Operator = ConditionOperatorType.NotIn,
						PropertyField = "LeaId",
						PropertyValue = text
					});
				}
				SearchResult<ServerModel.T_BZ_HouseLeaseImages> searchResult = null;
				while (num-- > 0L)
				{
					searchResult = Service.HouseService.SelectHouseLeaseImgInfo(acc, pageIndex, conditions.ToArray());
					if (searchResult.OperResult == OperResultEnum.Sucess)
					{
						if (pageIndex == 1)
						{
							num = ((searchResult.TotalRecordCount % BasePubs._downDataNum == 0L) ? (searchResult.TotalRecordCount / BasePubs._downDataNum) : (searchResult.TotalRecordCount / BasePubs._downDataNum + 1L));
							if (num == 1L)
							{
								num = 0L;
							}
							else
							{
								num -= 1L;
							}
						}
						foreach (ServerModel.T_BZ_HouseLeaseImages t_BZ_HouseLeaseImages in searchResult.Items)
						{
							ClientModel.T_BZ_HouseLeaseImages t_BZ_HouseLeaseImages2 = new ClientModel.T_BZ_HouseLeaseImages();
							t_BZ_HouseLeaseImages2.CatalogId = (int)t_BZ_HouseLeaseImages.CatalogId;
							t_BZ_HouseLeaseImages2.CreateTime = t_BZ_HouseLeaseImages.CreateTime;
							t_BZ_HouseLeaseImages2.CustId = t_BZ_HouseLeaseImages.CustId;
							t_BZ_HouseLeaseImages2.FileName = t_BZ_HouseLeaseImages.FileName;
							t_BZ_HouseLeaseImages2.IP = t_BZ_HouseLeaseImages.IP;
							t_BZ_HouseLeaseImages2.Path = t_BZ_HouseLeaseImages.Path;
							t_BZ_HouseLeaseImages2.RecordStatus = (long)t_BZ_HouseLeaseImages.RecordStatus;
							t_BZ_HouseLeaseImages2.Size = t_BZ_HouseLeaseImages.Size;
							t_BZ_HouseLeaseImages2.Title = t_BZ_HouseLeaseImages.Title;
							t_BZ_HouseLeaseImages2.LeaId = t_BZ_HouseLeaseImages.LeaId;
							t_BZ_HouseLeaseImages2.LeaImgId = t_BZ_HouseLeaseImages.LeaImgId;
							ClientDAL.T_BZ_HouseLeaseImages t_BZ_HouseLeaseImages3 = new ClientDAL.T_BZ_HouseLeaseImages();
							// Delete by LeaImgId before Add, so a re-downloaded image replaces its
							// local row.
							t_BZ_HouseLeaseImages3.Delete(Convert.ToInt32(t_BZ_HouseLeaseImages2.LeaImgId));
							t_BZ_HouseLeaseImages3.Add(t_BZ_HouseLeaseImages2);
						}
						pageIndex++;
						result = true;
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				PubFunction.Functions.WriteErrorLog(ex.ToString());
			}
			return result;
		}
	}
}
