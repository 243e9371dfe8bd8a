/*
 * Tracks a per-user task checklist and starts the client's background downloads. The checklist is
 * a JSON list of CustomerTask stored in T_BZ_Var under the name Customer.UserName + "TaskInfos".
 * It is loaded once into taskModelList through CurrentUserTaskInfo and found by task id. Changes
 * are made in memory through the "name:state;..." text in taskRemarks and reach the database only
 * through SaveUserTask. InitTaskState fills the step states from row counts in the house, site and
 * publish tables. AsyncLoadInfo queues download jobs on the thread pool through AsyncHanlder,
 * which marks each job Processing before its work and Processed after it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ClientDAL;
using System.Data.SqlClient;
using System.Threading;
using PubFunction;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ClientService
{
    public static partial class BasePubs
    {
        /// <summary>
        /// 获取指定时间，若与当前时间相差超过30天则返回30天前的日期时间
        /// </summary>
        /// <param name="_dateTime"></param>
        /// <returns></returns>
        public static string GetDateTimeStr(string _dateTime)
        {
            // Default result: the moment 30 days before now, with millisecond precision, which the
            // caller receives whenever the input is empty or too far away.
            string str = System.DateTime.Now.AddDays(-30.0).ToString("yyyy-MM-dd HH:mm:ss.fff");
            if (!string.IsNullOrEmpty(_dateTime))
            {
                DateTime now = System.DateTime.Now;
                // Convert.ToDateTime throws FormatException on text it cannot parse, and nothing
                // here catches it, so the caller sees the exception.
                now = Convert.ToDateTime(_dateTime);
                TimeSpan st1 = new System.TimeSpan(DateTime.Now.Ticks);
                TimeSpan st2 = new System.TimeSpan(now.Ticks);
                // Duration makes the gap absolute, so a date 45 days in the future is rejected
                // just like one 45 days in the past.
                TimeSpan st3 = st1.Subtract(st2).Duration();
                // Days is truncated, so a gap of 29 days 23 hours counts as 29 and is accepted,
                // while exactly 30 days is rejected. For example, an input 10 days old is returned
                // unchanged, in its original text form.
                if (st3.Days < 30)
                {
                    str = _dateTime;
                }
            }
            return str;
        }


        /// <summary>
        /// 获取客户端装修LOGO,
        /// </summary>
        /// <returns></returns>
        public static List<SupplyClass> GetSupplyClassList()
        {
            // Always returns exactly one entry, a PictureBox item of ShowType 1. Its URL host is
            // built from CityDomain, and CreateTime is left at default(DateTime).
            List<SupplyClass> list = new List<SupplyClass>();
            SupplyClass sc = null;
            sc = new SupplyClass();
            sc.ControlTypeName = "PictureBox";
            sc.Id = 1;
            sc.Remarks = "";
            sc.ShowType = 1;
            sc.ShowUrl = string.Format("http://{0}.housing.example/selfforum/sendinfo.htm",CityDomain);
            sc.Title = "";
            list.Add(sc);
            return list;
        }
        /// <summary>
        /// 判断当前小区简介是否存在
        /// </summary>
        /// <param name="buildingId">小区编号</param>
        /// <returns></returns>
        public static bool ExistsBuildingProfile(string buildingId)
        {


            // Stays false when any step throws, including Convert.ToInt64 on a non-numeric or
            // empty id, so errors read the same as "no profile".
            bool bl = false;
            try
            {
                ClientDAL.T_BZ_Building dal = new ClientDAL.T_BZ_Building();
                if (dal.ExistsBuildingProfile(Convert.ToInt64(buildingId)))
                {
                    bl = true;
                }
                else
                {
                    // When the local table has no profile, the result comes entirely from
                    // GetBuildingProfile for _account and this id.
                    bl= GetBuildingProfile(_account, buildingId);
                }
                return bl;
            }
            catch (Exception ex)
            {
                Functions.WriteErrorLog("获取小区简介信息时出错：" + ex.ToString());
                return bl;
            }
           
        }


        /// <summary>
        /// 取得信息栏信息
        /// </summary>
        /// <returns></returns>
        public static DataTable GetT_BZ_UserMessageAdvertisement(IServerService.Account account)
        {
            // An empty SearchCondition is passed, so no filter values are set on it here; the
            // service call supplies the whole table that is returned.
            IServerService.SearchCondition sc = new IServerService.SearchCondition();
            System.Data.DataTable dt = new System.Data.DataTable();
            dt = Service.HouseService.GetT_BZ_UserMessageAdvertisement(account, sc);
            return dt;
        }

        /// <summary>
        /// 当客户端启动的时候初始化各种标志，这些标志用于给界面显示相关的标志位，如出租、出售、普通房屋的绿灯或者提示标志等。
        /// </summary>
        public static void InitTaskState()
        {
            // This row name must match the one used in GetCurrentUserTaskStates and SaveUserTask,
            // because all three read or write the same T_BZ_Var row.
            string taskName = Customer.UserName + "TaskInfos";
            try
            {
                ClientDAL.T_ObejctBaseFun baseDal = new T_ObejctBaseFun();
                // Single quotes in the user name are doubled so that the name stays one SQL string
                // literal.
                DataSet dsTask = baseDal.GetDataSet("select VarValue from T_BZ_Var where VarName='" + taskName.Replace("'", "''") + "'");
                DataTable dt = dsTask.Tables[0];
                // The steps are only seeded when no stored row exists yet. Once a row is saved,
                // later startups keep whatever states it holds.
                if (dt == null || dt.Rows.Count == 0)
                {
                    // The step names "setSite", "creat" and "publish" must match the keys in the
                    // default taskRemarks text. This first call also loads the task list, which
                    // inserts the default row because none exists yet.
                    UpdateUserTaskStates("0", "setSite", IsSetSites() ? "1" : "0");
                    UpdateUserTaskStates("0", "creat", IsCreate() ? "1" : "0");
                    UpdateUserTaskStates("0", "publish", IsPubHouse() ? "1" : "0");

                    // An empty result means no step of task "0" is still at state 0, so all three
                    // checks found existing data.
                    string taskNo = GetUserNoCompleteTaskFlag("0", "0");

                    if (string.IsNullOrEmpty(taskNo))
                    {
                        CustomerTask ct = GetUserTaskForTaskNo("0");
                        if (ct != null)
                        {
                            // Only this all-done branch saves right away. Otherwise the seeded
                            // step states stay in memory until a later SaveUserTask, for example
                            // from SetUserTaskExecing.
                            ct.taskComplateds = 1;
                            SaveUserTask();
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 根据数据获取关于这个用户的任务的状态信息
        /// </summary>
        private static string GetCurrentUserTaskStates()
        {
            // Default list used when no row exists: one task with id "0", not enabled, not
            // complete, not running, and all three steps at 0.
            string taskRemarks = "[" +
                       "{\"taskComplateds\":0,\"taskEnables\":0,\"execing\":0,\"taskIds\":\"0\",\"taskRemarks\":\"setSite:0;creat:0;publish:0\"}" +
              "]";
            string taskName = Customer.UserName + "TaskInfos";
            try
            {
                ClientDAL.T_ObejctBaseFun baseDal = new T_ObejctBaseFun();
                DataSet dsTask = baseDal.GetDataSet("select VarValue from T_BZ_Var where VarName='" + taskName.Replace("'", "''") + "'");
                DataTable dt = dsTask.Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    // The default JSON is written as the user's row at once, so the row exists
                    // from the first read onward.
                    string strsql = "insert into T_BZ_Var(VarName,VarValue) values('" + taskName.Replace("'", "''") + "','" + taskRemarks.Replace("'", "''") + "')";
                    baseDal.ExecSql(strsql);
                }
                else
                {
                    taskRemarks = dt.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                // On a database error the default text is still deserialized below, so callers get
                // a usable list even though nothing was stored.
                Functions.WriteErrorLog(ex.ToString());

            }
            // The result replaces the shared taskModelList. Exceptions from deserializing are not
            // caught here, and the returned string is ignored by every caller in this file.
            taskModelList = PubFunction.ObjectSerializer.FromJsonString<List<CustomerTask>>(taskRemarks);
            return taskRemarks;
        }

        /// <summary>
        /// Lazily loaded: the first read queries the database, and later reads return the same
        /// cached list. Changes made to the database after that are not picked up.
        /// </summary>
        public static List<CustomerTask> CurrentUserTaskInfo
        {

            get
            {
                if (taskModelList == null)
                {
                    GetCurrentUserTaskStates();
                }
                return taskModelList;
            }
            
        }

        /// <summary>
        /// 判断该客户是否已录入过出售或出租房源
        /// </summary>
        /// <returns>true:录入过了，false:还没有录入过</returns>
        public static bool IsCreate()
        {
            ClientDAL.T_ObejctBaseFun baseDal = new T_ObejctBaseFun();
            // CustId is written straight into the SQL text as a number.
            string strsqlTradeCount = "select count(TraId) from T_BZ_HouseTrade where Custid=" + CustId;
            DataSet dsTradeCount = baseDal.GetDataSet(strsqlTradeCount);
            DataTable dt2 = dsTradeCount.Tables[0];

            if (dt2 != null && dt2.Rows.Count > 0)
            {
                int count = 0;
                // TryParse leaves count at 0 for DBNull or any non-numeric value, so such a result
                // reads as "no houses".
                int.TryParse(dt2.Rows[0][0].ToString(), out count);
                if (count > 0)
                {
                    // Returns as soon as sale rows exist; the lease table is only queried when
                    // there are no sale rows.
                    return true;
                }
            }

            string strsqlLeaseCount = "select count(LeaId) from T_BZ_HouseLease where CustId=" + CustId;
            DataSet dsLeaseCount = baseDal.GetDataSet(strsqlLeaseCount);
            DataTable dt = dsLeaseCount.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                int count = 0;
                int.TryParse(dt.Rows[0][0].ToString(), out count);
                if (count > 0)
                {
                    return true;
                }
            }


            return false;
        }



        /// <summary>
        /// 该用户以前是否已经设定过站点
        /// </summary>
        /// <returns>true:已经设定过了，false:还没有设定过</returns>
        public static bool IsSetSites()
        {
            ClientDAL.T_ObejctBaseFun baseDal = new T_ObejctBaseFun();
            // A single count query: any row in T_BZ_CustomerSite for this customer means sites
            // have been set.
            string strsqlTradeCount = "select count(CustId) from T_BZ_CustomerSite where CustId=" + CustId;
            DataSet dsTradeCount = baseDal.GetDataSet(strsqlTradeCount);
            DataTable dt2 = dsTradeCount.Tables[0];

            if (dt2 != null && dt2.Rows.Count > 0)
            {
                int count = 0;
                int.TryParse(dt2.Rows[0][0].ToString(), out count);
                if (count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 该用户以前是否发布过房源信息，我们只要有一个信息被发布过就认为他已经发布过了这个信息
        /// </summary>
        /// <returns></returns>
        public static bool IsPubHouse()
        {
            ClientDAL.T_ObejctBaseFun baseDal = new T_ObejctBaseFun();
            // Same two-step pattern as IsCreate, but over the publish tables: sale publications
            // first, then lease publications only when there are none.
            string strsqlTradeCount = "select count(TraPubId) from T_BZ_HouseTradePublish where CustId=" + CustId;
            DataSet dsTradeCount = baseDal.GetDataSet(strsqlTradeCount);
            DataTable dt2 = dsTradeCount.Tables[0];

            if (dt2 != null && dt2.Rows.Count > 0)
            {
                int count = 0;
                int.TryParse(dt2.Rows[0][0].ToString(), out count);
                if (count > 0)
                {
                    return true;
                }
            }

            string strsqlLeaseCount = "select count(LeaPubId) from T_BZ_HouseLeasePublish where CustId=" + CustId;
            DataSet dsLeaseCount = baseDal.GetDataSet(strsqlLeaseCount);
            DataTable dt = dsLeaseCount.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                int count = 0;
                int.TryParse(dt.Rows[0][0].ToString(), out count);
                if (count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 根据Taskid获取该任务的数据模型
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public static CustomerTask GetUserTaskForTaskNo(string taskId)
        {
            // Find returns the first task whose taskIds equals the id exactly, or null when none
            // does. Every task helper below treats null as "task not found".
            CustomerTask cf = CurrentUserTaskInfo.Find(c =>
            {
                if (c.taskIds == taskId) return true;
                return false;
            });
            return cf;
        }

        /// <summary>
        /// 更改任务的状态
        /// </summary>
        /// <param name="taskName"></param>
        /// <param name="taskId"></param>
        /// <param name="state"></param>
        public static void UpdateUserTaskStates(string taskId, string taskName, string state)
        {
            // Edits only the in-memory task; SaveUserTask has to run before the change is stored.
            CustomerTask cf = GetUserTaskForTaskNo(taskId);
            if (cf != null)
            {
                string remarks = cf.taskRemarks;
                string src = string.Empty;
                string[] arryAllTask = remarks.Split(';');
                foreach (string item in arryAllTask)
                {
                    // The match is a substring test, so the first segment containing the name
                    // wins. For example, "creat" matches the segment "creat:0".
                    if (item.IndexOf(taskName) > -1)
                    {
                        src = item;
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(src))
                {
                    string des = taskName + ":" + state;
                    // Every occurrence of the old segment is replaced. For
                    // "setSite:0;creat:0;publish:0" with ("creat", "1") the result is
                    // "setSite:0;creat:1;publish:0". An unknown name leaves the text unchanged and
                    // adds no new step.
                    remarks = remarks.Replace(src, des);
                }
                cf.taskRemarks = remarks;
            }
        }

        /// <summary>
        ///  根据状态查找的code或者描述，如果查找到了则返回taskname(备注栏上)
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public static string GetUserNoCompleteTaskFlag(string taskId, string state)
        {
            CustomerTask cf = GetUserTaskForTaskNo(taskId);
            if (cf != null && !string.IsNullOrEmpty(cf.taskRemarks))
            {
                // Captures the characters before ":" + state, excluding semicolons, spaces and
                // colons. There is no boundary after the state, so the value only has to begin
                // with it.
                string patt = @"(?<taskName>[^; :]*?):" + state + "";
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(patt);
                if (reg.IsMatch(cf.taskRemarks))
                {
                    // Returns the first step at that state. For "setSite:1;creat:0;publish:0" with
                    // state "0", the first position tried fails on ":1", and the match at
                    // "creat:0" gives "creat".
                    return (reg.Match(cf.taskRemarks).Groups["taskName"].Value) ?? "";
                }
            }
            return "";
        }

        /// <summary>
        ///  根据状态查找的code或者描述，如果未查到则返回"publish"，否则返回"no"加任务名
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public static string GetUserNoCOmpleteTaskOrOverFlag(string taskId, string state)
        {
            // Example: with "creat" still at state 0 the result is "nocreat". When no step is at
            // that state, or the task is missing, the result is "publish".
            string taskFlag = GetUserNoCompleteTaskFlag(taskId, state);
            if (string.IsNullOrEmpty(taskFlag))
            {
                taskFlag = "publish";
            }
            else
            {
                taskFlag = "no" + taskFlag;
            }
            return taskFlag;
           
        }

       

        /// <summary>
        /// 判断用户某个任务是否已完成，根据备注内容
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="taskName"></param>
        /// <returns></returns>
        public static bool IsUserTaskComplete(string taskId, string taskName)
        {
            CustomerTask cf = GetUserTaskForTaskNo(taskId);
            // Plain substring test for name + ":1". A missing task or empty remarks count as not
            // complete.
            if ((cf != null && !string.IsNullOrEmpty(cf.taskRemarks)) && cf.taskRemarks.Contains(taskName + ":1"))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// 把用户的任务保存到数据库里
        /// </summary>
        public static void SaveUserTask()
        {
            // Nothing is written unless the list was loaded first through CurrentUserTaskInfo,
            // because taskModelList is only filled there.
            if (taskModelList != null)
            {
                // The whole list is serialized, so every task and every unsaved in-memory edit is
                // written together.
                string taskRemark = PubFunction.ObjectSerializer.ToJson(taskModelList);
                string taskName = Customer.UserName + "TaskInfos";
              
                try
                {
                    ClientDAL.T_ObejctBaseFun baseDal = new T_ObejctBaseFun();
                    // Works as an upsert: it checks for the row first, then inserts when the row
                    // is missing and updates when it exists.
                    DataSet dsTask = baseDal.GetDataSet("select VarValue from T_BZ_Var where VarName='" + taskName.Replace("'", "''") + "'");
                    DataTable dt = dsTask.Tables[0];
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        string strsql = "insert into T_BZ_Var(VarName,VarValue) values('" + taskName.Replace("'", "''") + "','" + taskRemark.Replace("'", "''") + "')";
                        baseDal.ExecSql(strsql);
                    }
                    else
                    {
                        string strsql = "update T_BZ_Var set VarValue='" + taskRemark.Replace("'", "''") + "' where VarName='" + taskName.Replace("'", "''") + "'";
                        baseDal.ExecSql(strsql);
                    }
                }
                catch (Exception ex)
                {
                    // Save failures are only logged; the in-memory list keeps the changes either
                    // way.
                    Functions.WriteErrorLog(ex.ToString());
                }
            }
        }



        /// <summary>
        /// 判断用户是否已经进行了手机验证
        /// </summary>
        /// <returns>true  已经手机验证，false  未手机验证</returns>
        public static bool IsPhoneVali()
        {
            // Any non-zero RecomState counts as verified; only 0 means not verified.
            return !(BasePubs.Customer.RecomState == 0);
        }

        /// <summary>
        /// 获取存在的数据
        /// </summary>
        /// <returns></returns>
        public static List<IServerService.ImgField> ExistsImgFieldList(List<IServerService.ImgField> houseImgField)
        {
            List<IServerService.ImgField> ImgFieldList = new List<IServerService.ImgField>();
            try
            {
                // A null or empty input gives a new empty list, never null.
                if (houseImgField == null)
                {
                    return ImgFieldList;
                }
                if (houseImgField.Count < 1)
                {
                    return ImgFieldList;
                }
                foreach (IServerService.ImgField imgField in houseImgField)
                {
                    // File.Exists returns false instead of throwing for null, empty or invalid
                    // paths, so such entries are simply dropped.
                    if (System.IO.File.Exists(imgField.ImgPath))
                    {
                        ImgFieldList.Add(imgField);
                    }
                }
                return ImgFieldList;
            }
            catch (Exception ex)
            {
                // If an entry itself is null, its ImgPath access throws, and the entries gathered
                // before it are returned.
                Functions.WriteErrorLog("判断图片信息是否存在时，异常：" + ex.ToString());
                return ImgFieldList;
            }
        }



        /// <summary>
        /// 获取指定任务的备注信息，备注存储此任务下每一步的完成情况，以;拼接，如：setSite:0;creat:0
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public static string GetUserTaskRemark(string taskId)
        {
            CustomerTask cf = GetUserTaskForTaskNo(taskId);
            if (cf != null)
            {
                // Can be null when the stored task has no remarks; "" is returned only when the
                // task is missing.
                return cf.taskRemarks;
            }
            return "";
        }

        /// <summary>
        /// 获取指定任务的备注信息以及该客户是否已经完成手机验证
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public static string GetUserTaskRemarkAndPhoneState(string taskId)
        {
            // Uses the same "name:state;" form as the steps, for example
            // "status:1;setSite:1;creat:0;publish:0", so one split by ';' parses both.
            return (IsPhoneVali() ? "status:1;" : "status:0;") + GetUserTaskRemark(taskId);
        }

        /// <summary>
        /// 判断任务是否已完成
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public static bool IsUserTaskCompleted(string taskId)
        {
            CustomerTask cf = GetUserTaskForTaskNo(taskId);
            // Any non-zero value counts as complete; a missing task counts as not complete.
            return cf != null && cf.taskComplateds != 0;
        }

        /// <summary>
        /// 判断任务是否可执行
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public static bool IsUserTaskEnable(string taskId)
        {
            CustomerTask cf = GetUserTaskForTaskNo(taskId);
            // Any non-zero taskEnables counts as enabled; a missing task is never enabled.
            return cf != null && cf.taskEnables != 0;
        }

        /// <summary>
        /// 设置任务正在执行
        /// </summary>
        /// <param name="taskId"></param>
        public static void SetUserTaskExecing(string taskId)
        {

            CustomerTask cf = GetUserTaskForTaskNo(taskId);
            if (cf != null)
            {
                // Saving here stores the whole list, so any unsaved step changes made earlier are
                // stored along with the execing flag.
                cf.execing = 1;
                SaveUserTask();
            }
        }

        /// <summary>
        /// 判断任务是否弹出新任务，仅当任务正在执行且任务名在备注栏中未完成
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="taskName"></param>
        public static bool IsUserTaskMsgPopu(string taskId, string taskName)
        {
            CustomerTask cf = GetUserTaskForTaskNo(taskId);
            // Needs execing exactly 1 and the step text name + ":0". Remarks are read without a
            // null check, unlike IsUserTaskComplete.
            return cf != null && cf.execing==1 && cf.taskRemarks.Contains(taskName + ":0");
        }


        /// <summary>
        /// 异步
        /// </summary>
        /// <param name="asyncAction"></param>
        /// <param name="obj"></param>
        /// <param name="callBackAction"></param>
        public static void AsyncHanlder(Action<object> asyncAction, object obj, Action<object> callBackAction)
        {
            // The lock covers only the queueing call. The work itself runs later on a pool thread,
            // outside the lock, with no order between queued items.
            lock (_lockAsyncObj)
            {
                if (asyncAction != null)
                {

                    // obj is handed to the pool item and becomes _obj, the only value the work
                    // delegate receives.
                    ThreadPool.QueueUserWorkItem((object _obj) =>
                        {
                            try
                            {
                                asyncAction(_obj);
                            }
                            catch (Exception ex)
                            {
                                Functions.WriteErrorLog(ex.ToString());
                            }
                            finally
                            {
                                // The callback runs in finally, so it fires even when the work
                                // threw. A job is therefore marked Processed whether or not it
                                // succeeded.
                                if (callBackAction != null)
                                {
                                    try
                                    {
                                        // The callback always receives null, not obj or any result
                                        // of the work.
                                        callBackAction(null);
                                    }
                                    catch (Exception ex)
                                    {
                                        Functions.WriteErrorLog("AsyncHanlder:" + ex.ToString());
                                    }
                                }
                            }
                        }, obj);
                }
            }
        }
      
    
        /// <summary>
        /// 判断是否发布过出售
        /// </summary>
        /// <returns></returns>
        public static bool IsHouseTrade()
        {
            return !string.IsNullOrEmpty(getTopTradeIds());
        }

        /// <summary>
        /// 判断是否发布过出租
        /// </summary>
        /// <returns></returns>
        public static bool IsHouseLease()
        {
            return !string.IsNullOrEmpty(getTopLeaseIds());
        }

        /// <summary>
        /// Queues up to 19 jobs: 7 sale jobs when IsHouseTrade holds, 7 lease jobs when
        /// IsHouseLease holds, and 5 jobs that always run. All of them run at the same time on the
        /// pool, in no set order.
        /// </summary>
        public static void AsyncLoadInfo()
        {
            if (IsHouseTrade())
            {

                AsyncHanlder((obj) =>
                    {
                        // The Processing state is set inside the job, so it appears only once a
                        // pool thread starts the work, not at the moment of queueing.
                        SetAsyncTaskState(AsyncTaskEnum.DownTopHouseTradePublish, AsyncTaskStateEnum.Processing);
                        DownHouseTradePublishe2(Account);
                    }, null, (obj) =>
                        {
                            SetAsyncTaskState(AsyncTaskEnum.DownTopHouseTradePublish, AsyncTaskStateEnum.Processed);
                        });
                AsyncHanlder((obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownTopHouseTradeImgInfo, AsyncTaskStateEnum.Processing);
                    DownHouseTradeImgInfo2(Account);
                }, null, (obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownTopHouseTradeImgInfo, AsyncTaskStateEnum.Processed);
                });
                AsyncHanlder((obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownTopHouseTradeImgPublish, AsyncTaskStateEnum.Processing);
                    DownHouseTradeImgPublish2(Account);
                }, null, (obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownTopHouseTradeImgPublish, AsyncTaskStateEnum.Processed);
                });

                AsyncHanlder((obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseTrade, AsyncTaskStateEnum.Processing);
                    DownHouseTrade(Account);
                }, null, (obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseTrade, AsyncTaskStateEnum.Processed);
                });
                AsyncHanlder((obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseTradePublish, AsyncTaskStateEnum.Processing);
                    DownHouseTradePublish(Account);
                }, null, (obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseTradePublish, AsyncTaskStateEnum.Processed);
                });
                AsyncHanlder((obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseTradeImgInfo, AsyncTaskStateEnum.Processing);
                    DownHouseTradeImgInfo(Account);
                }, null, (obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseTradeImgInfo, AsyncTaskStateEnum.Processed);
                });
                AsyncHanlder((obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseTradeImgPublish, AsyncTaskStateEnum.Processing);
                    DownHouseTradeImgPublish(Account);
                }, null, (obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseTradeImgPublish, AsyncTaskStateEnum.Processed);
                });
                
            }

            // Checked on its own, so a customer with both sales and leases gets both groups of
            // jobs.
            if (IsHouseLease())
            {
                AsyncHanlder((obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownTopHouseLeasePublish, AsyncTaskStateEnum.Processing);
                    DownHouseLeasePublishe2(Account);
                }, null, (obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownTopHouseLeasePublish, AsyncTaskStateEnum.Processed);
                });
                AsyncHanlder((obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownTopHouseLeaseImgInfo, AsyncTaskStateEnum.Processing);
                    DownHouseLeaseImgInfo2(Account);
                }, null, (obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownTopHouseLeaseImgInfo, AsyncTaskStateEnum.Processed);
                });
                AsyncHanlder((obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownTopHouseLeaseImgPublish, AsyncTaskStateEnum.Processing);
                    DownHouseLeaseImgPublish2(Account);
                }, null, (obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownTopHouseLeaseImgPublish, AsyncTaskStateEnum.Processed);
                });
                AsyncHanlder((obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseLease, AsyncTaskStateEnum.Processing);
                    DownHouseLease(Account);
                }, null, (obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseLease, AsyncTaskStateEnum.Processed);
                });
                AsyncHanlder((obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseLeasePublish, AsyncTaskStateEnum.Processing);
                    DownHouseLeasePublish(Account);
                }, null, (obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseLeasePublish, AsyncTaskStateEnum.Processed);
                });
                AsyncHanlder((obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseLeaseImgInfo, AsyncTaskStateEnum.Processing);
                    DownHouseLeaseImgInfo(Account);
                }, null, (obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseLeaseImgInfo, AsyncTaskStateEnum.Processed);
                });
                AsyncHanlder((obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseLeaseImgPublish, AsyncTaskStateEnum.Processing);
                    DownHouseLeaseImgPublish(Account);
                }, null, (obj) =>
                {
                    SetAsyncTaskState(AsyncTaskEnum.DownHouseLeaseImgPublish, AsyncTaskStateEnum.Processed);
                });
            }

            // These five jobs are queued whatever the customer's sales or leases are.
            AsyncHanlder((obj) =>
            {
                SetAsyncTaskState(AsyncTaskEnum.DownHouseTemplate, AsyncTaskStateEnum.Processing);
                DownHouseTemplate(Account);
            }, null, (obj) =>
            {
                SetAsyncTaskState(AsyncTaskEnum.DownHouseTemplate, AsyncTaskStateEnum.Processed);
            });
            AsyncHanlder((obj) =>
            {
                SetAsyncTaskState(AsyncTaskEnum.DownConfigCard, AsyncTaskStateEnum.Processing);
                DownConfigCard(Account);
            }, null, (obj) =>
            {
                SetAsyncTaskState(AsyncTaskEnum.DownConfigCard, AsyncTaskStateEnum.Processed);
            });
            AsyncHanlder((obj) =>
            {
                SetAsyncTaskState(AsyncTaskEnum.DownBuilding, AsyncTaskStateEnum.Processing);
                DownBuilding(Account);
            }, null, (obj) =>
            {
                SetAsyncTaskState(AsyncTaskEnum.DownBuilding, AsyncTaskStateEnum.Processed);
            });
            AsyncHanlder((obj) =>
            {
                SetAsyncTaskState(AsyncTaskEnum.DownGeneral, AsyncTaskStateEnum.Processing);
                DownGeneral(Account);
            }, null, (obj) =>
            {
                SetAsyncTaskState(AsyncTaskEnum.DownGeneral, AsyncTaskStateEnum.Processed);
            });
            AsyncHanlder((obj) =>
            {
                SetAsyncTaskState(AsyncTaskEnum.DownRegion, AsyncTaskStateEnum.Processing);
                DownRegion(Account);
            }, null, (obj) =>
            {
                SetAsyncTaskState(AsyncTaskEnum.DownRegion, AsyncTaskStateEnum.Processed);
            });


            
        }

        public static void AsyncLoadInfo2()
        {
        }
    }

    /// <summary>
    /// Holds one checklist entry, which is serialized into the T_BZ_Var row. The default JSON in
    /// GetCurrentUserTaskStates uses exactly these property names as keys.
    /// </summary>
    [DataContractAttribute]
    public class CustomerTask
    {
        private string taskId;
        private int taskEnable;
        private int taskComplated;
        private string taskRemark;

        public CustomerTask()
        { }

        /// <summary>
        /// execing is not a parameter, so tasks built here start with execing 0.
        /// </summary>
        public CustomerTask(string taskId, int taskEnable, int taskComplated, string taskRemark)
        {
            this.taskId = taskId;
            this.taskEnable = taskEnable;
            this.taskComplated = taskComplated;
            this.taskRemark = taskRemark;
        }

        [DataMember()]
        public string taskIds
        {
            get { return taskId; }
            set { taskId = value; }
        }

        [DataMember()]
        public int taskEnables
        {
            get { return taskEnable; }
            set { taskEnable = value; }
        }

        [DataMember()]
        public int execing{ get; set; }

        [DataMember()]
        public int taskComplateds
        {
            get { return taskComplated; }
            set { taskComplated = value; }
        }

        [DataMember()]
        public string taskRemarks
        {
            get { return taskRemark; }
            set { taskRemark = value; }
        }
    }


    /// <summary>
    /// Carries download progress: CurrentNum of MaxCount for the table named in TableName.
    /// </summary>
    public class DownEventArgs
        : EventArgs
    {
        /// <summary>
        /// 要下载的总数量
        /// </summary>
        public int MaxCount { get; set; }

        /// <summary>
        /// 当前下载总数
        /// </summary>
        public int CurrentNum { get; set; }

        /// <summary>
        /// 下载表名
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
    }
    /// <summary>
    /// Plain data holder; GetSupplyClassList fills every field except CreateTime.
    /// </summary>
    public class SupplyClass
    {
        private int _Id;

        /// <summary>
        /// 获取或设置主键。
        /// </summary>
        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }
        private string _Title;

        /// <summary>
        /// 获取或设置标题。
        /// </summary>
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        private string _ShowUrl;

        /// <summary>
        /// 展示URL。
        /// </summary>
        public string ShowUrl
        {
            get { return _ShowUrl; }
            set { _ShowUrl = value; }
        }
        private int _showType;

        /// <summary>
        /// 广告位类型
        /// </summary>
        public int ShowType
        {
            get { return _showType; }
            set { _showType = value; }
        }
        private string _controlTypeName;

        /// <summary>
        /// 获取或设置广告位类型名称。
        /// </summary>
        public string ControlTypeName
        {
            get { return _controlTypeName; }
            set { _controlTypeName = value; }
        }
        private string _remarks;

        /// <summary>
        /// 获取或设置备注。
        /// </summary>
        public string Remarks
        {
            get { return _remarks; }
            set { _remarks = value; }
        }
        private DateTime _createTime;

        /// <summary>
        /// 建表时间
        /// </summary>
        public DateTime CreateTime
        {
            get { return _createTime; }
            set { _createTime = value; }
        }
    }
}
