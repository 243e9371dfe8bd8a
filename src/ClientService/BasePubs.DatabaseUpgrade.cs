/*
 * Brings the schema of a local OLE DB database up to date, one version step at a time, by checking
 * a stored version number against fixed thresholds. UpdateDB reads the version recorded under the
 * name DbVer and scales it by 100 to an integer. It then picks the first step whose threshold is
 * above that integer, runs that step's ALTER, CREATE and DELETE statements through DbHelperOleDb,
 * and records the step's version. Steps up to 1.35 return 1 after running alone; from 1.36 on, the
 * steps run one after another in the same call and the call ends with 2. A step that throws
 * returns 0 and leaves DbVer at whatever the last completed step wrote.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ClientDAL;

namespace ClientService
{
    public static partial class BasePubs
    {
        /// <summary>
        /// Returns 1 when the scaled version was below 135 and exactly one step ran, 2 when it
        /// reached the end, and 0 when a step threw. It applies one step per call until version
        /// 1.35, so a caller that keeps calling while the result is 1 reaches 2 at the end. Every
        /// step ends with the same lookup-then-update-or-insert of the DbVer row. That write is the
        /// last statement in each try, so a step that throws before it leaves the recorded version
        /// unchanged.
        /// </summary>
        public static int UpdateDB()
        {
            // Name passed to GetGlobolString for the program version; this method only reads it
            // and never writes it.
            string varName = "PublisherAssitant";
            // Key that is read at the start and written back by every step's select, update or
            // insert on T_BZ_Var. The read and the writes must use the same name, or each call
            // would see the old version again.
            string vDbVarName = "DbVer";
            // Versions are held as text such as "1.04" and compared as integers scaled by 100.
            // Convert.ToInt32 on a float rounds to the nearest whole number, so "1.04" parsed to a
            // float just under 1.04 still gives 104, not 103. ProValue and DbValue below are
            // derived the same way.
            int Version = Convert.ToInt32(Convert.ToSingle(BasePubs.Version)*100);    //当前版本
            // value and ProValue carry the program version in the same scaled form; the threshold
            // tests below use only DbValue.
            string value = BasePubs.GetGlobolString(varName, "1.01");           //程序版本
            // If the "1.01" passed as the second argument comes back, DbValue is 101 and the 1.04
            // step is chosen.
            string DbVersion = BasePubs.GetGlobolString(vDbVarName, "1.01");       //数据库版本
            int ProValue = Convert.ToInt32(Convert.ToSingle(value)*100);          //程序版本
            // DbValue is never reassigned. Within one call, every threshold test sees the version
            // as it was on entry, even after a step has written a newer one.
            int DbValue = Convert.ToInt32(Convert.ToSingle(DbVersion)*100);          //数据库版本
            string sql = ""; 
            // From here to the 1.35 step the tests form one else-if chain. Only the first
            // threshold above DbValue runs, and that branch returns. Example: DbValue 101 passes
            // this test, runs this step and returns 1. The next call reads 1.04 (104), skips this
            // branch and lands in the one below.
            if (DbValue < 104)//更新数据库到1.04
            {
                try
                {
                    // This inner try lets creation of the variable table fail without stopping the
                    // step. The empty catch discards the exception, so the ALTER and DELETE
                    // statements below run either way.
                    try
                    {
                        #region 更新数据库到版本1.04 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB
                        // T_BZ_Var is the table where every step records the database version, so
                        // it has to exist before the insert or update at the end of this step.
                        string CreateTable = @"CREATE TABLE T_BZ_Var (
	                               VarName text (30)  NOT NULL ,
	                               VarValue text (250)  NULL 
                                   ) ";
                        DbHelperOleDb.ExecuteSql(CreateTable);

                        #endregion 
                    }
                    catch { }
                    // HelpKey is added as a nullable 50-character text column on the building
                    // table.
                    sql = "alter table T_BZ_Building add column HelpKey Text(50) null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    // CreateTime on both the trade and lease image tables is retyped to
                    // 50-character text.
                    sql = "alter table T_BZ_HouseTradeImages alter column CreateTime Text(50) ";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_HouseLeaseImages alter column CreateTime Text(50) ";
                    DbHelperOleDb.ExecuteSql(sql);
                    // Every building row is deleted after HelpKey is added, so after this step the
                    // table is empty and no row is left with the new column unset.
                    sql = "delete from T_BZ_Building";
                    DbHelperOleDb.ExecuteSql(sql);
                    // Lookup that decides between update and insert, so a database with no DbVer
                    // row gets one and an existing row is not duplicated. The same three
                    // statements close every step below.
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    // Any non-null result from GetSingle is taken to mean the row exists.
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.04' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.04') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                }
                catch (Exception E)
                {
                    // The exception text goes to the error log and the method returns 0.
                    // Statements that ran before the failure are not undone here, and the version
                    // row is not advanced.
                    PubFunction.Functions.WriteErrorLog(E.ToString());

                    return 0;
                }

                // 1 tells the caller that one step ran; the next call starts from the version just
                // written.
                return 1;
            }
            else if (DbValue < 118)//更新数据库到1.16
            {
                // Reached for scaled versions 104 to 117. The version written here is 1.18, so the
                // next call resumes at the 1.21 step; the thresholds and written versions are not
                // consecutive hundredths.
                try
                {
                    #region 更新数据库到版本1.16 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB
                    //添加楼宇Id字段
                    sql = "alter table T_BZ_Building add column FtBuildingId Text(50) null ";
                    // FtBuildingId is added, then the next statement deletes every building row,
                    // so the table ends this step empty and already carrying the new column.
                    DbHelperOleDb.ExecuteSql(sql);
                    //清空楼宇表
                    sql = "delete from T_BZ_Building";

                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.18' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.18') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    #endregion 
                }
                catch (Exception E)
                {
                    // Same failure handling as the other steps: log, return 0, version left at its
                    // old value.
                    PubFunction.Functions.WriteErrorLog(E.ToString());

                    return 0;
                }

                return 1;
            }
            else if (DbValue < 121)//更新数据库到1.21
            {
                // Reached for scaled versions 118 to 120. This step adds columns to the building,
                // lease and trade tables.
                try
                {
                    #region 更新数据库到版本1.21 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB

                    //楼宇表中已使用次数字段
                    sql = "alter table T_BZ_Building add column UsedNum long null  ";
                    // UsedNum is added as a nullable long, and then every existing row is set to 0
                    // so counts start at zero rather than null. The two statements cannot swap
                    // places, because the UPDATE names a column that only exists after the ALTER.
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "update  T_BZ_Building set UsedNum=0";
                    DbHelperOleDb.ExecuteSql(sql);
                    //租房信息中租房编号字段
                    sql = "alter table T_BZ_HouseLease add column LeaNo Text(30) null ";
                    // Each ALTER here runs on its own. If one throws, the columns added before it
                    // stay in place while DbVer still reads the old version.
                    DbHelperOleDb.ExecuteSql(sql);
                    //租房信息室内配置字段
                    sql = "alter table T_BZ_HouseLease add column HouseFeatures Text(200) null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    //售房编号字段
                    sql = "alter table T_BZ_HouseTrade add column TraNo Text(30) null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    //售房信息室内配置字段
                    sql = "alter table T_BZ_HouseTrade add column HouseFeatures Text(200) null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    //售房信息置配设施字段
                    sql = "alter table T_BZ_HouseTrade add column HouseFixings Text(200) null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    //更新版本

                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.21' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.21') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    #endregion 
                }
                catch (Exception E)
                {
                    PubFunction.Functions.WriteErrorLog(E.ToString());

                    return 0;
                }

                return 1;
            }
            else if (DbValue < 122)//更新数据库到1.22
            {
                // Reached for version 1.21 only. This step and the 1.23 step change no schema;
                // they only advance the recorded version.
                try
                {
                    #region 更新数据库到版本1.22 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB

                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.22' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.22') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    #endregion
                }
                catch (Exception E)
                {
                    PubFunction.Functions.WriteErrorLog(E.ToString());

                    return 0;
                }

                return 1;
            }
            else if (DbValue < 123)//更新数据库到1.23
            {
                // Reached for version 1.22; as in the step above, only the version row changes.
                try
                {
                    #region 更新数据库到版本1.23 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB

                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.23' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.23') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    #endregion
                }
                catch (Exception E)
                {
                    PubFunction.Functions.WriteErrorLog(E.ToString());

                    return 0;
                }

                return 1;
            }
            else if (DbValue < 124)//更新数据库到1.24
            {
                // Reached for version 1.23. This step creates two staging tables with identical
                // columns, one for lease listings and one for trade listings. Id is an
                // auto-increment counter, and CustId and SiteId are required.
                try
                {
                    #region 更新数据库到版本1.24 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB
                    //用于存放房源信息的临时表
                    string CreateTable = @"CREATE TABLE T_BZ_SiteHouseLease (
	Id counter primary key ,
	CustId long NOT NULL ,
	SiteHouseId text (100)  NULL ,
	SiteId long NOT  NULL ,
	SiteBuildingName text (255)  NULL ,
	SiteBuildingAddress text (255)  NULL ,
	SiteBuildingID text (100)  NULL ,
	BuildingId long  NULL ,
	HouseKind text (255)  NULL ,
	Title text (255)  NULL ,
	Room long NULL ,
    Holl long NULL ,
    Loo long NULL ,
    Cook long NULL ,
    Terrace long NULL ,
	Direction text (255)  NULL ,
    BirthYear long  NULL ,
    Area NUMERIC (18,2) NULL,
	Deck text (255)  NULL ,
	LeaseWay text (255)  NULL ,
    HouseFixings text (255)  NULL ,
	Price NUMERIC (18,2) NULL,
    Floor long  NULL ,
    FloorCount long  NULL ,
    ListUrl Memo  NULL ,
    ShowUrl Memo  NULL ,
    EditUrl Memo  NULL ,
    RefreshUrl Memo  NULL ,
    DeleteUrl Memo  NULL ,
	CreateTime datetime NULL ,
	LastModifyTime datetime NULL ,
    Notes1 Memo  NULL ,
    Notes2 Memo  NULL ,
    Notes3 Memo  NULL 
) ";
                    DbHelperOleDb.ExecuteSql(CreateTable);
                    CreateTable = @"CREATE TABLE T_BZ_SiteHouseTrade (
	Id counter primary key ,
	CustId long NOT NULL ,
	SiteHouseId text (100)  NULL ,
	SiteId long NOT  NULL ,
	SiteBuildingName text (255)  NULL ,
	SiteBuildingAddress text (255)  NULL ,
	SiteBuildingID text (100)  NULL ,
	BuildingId long  NULL ,
	HouseKind text (255)  NULL ,
	Title text (255)  NULL ,
	Room long NULL ,
    Holl long NULL ,
    Loo long NULL ,
    Cook long NULL ,
    Terrace long NULL ,
	Direction text (255)  NULL ,
    BirthYear long  NULL ,
    Area NUMERIC (18,2) NULL,
	Deck text (255)  NULL ,
	LeaseWay text (255)  NULL ,
    HouseFixings text (255)  NULL ,
	Price NUMERIC (18,2) NULL,
    Floor long  NULL ,
    FloorCount long  NULL ,
    ListUrl Memo  NULL ,
    ShowUrl Memo  NULL ,
    EditUrl Memo  NULL ,
    RefreshUrl Memo  NULL ,
    DeleteUrl Memo  NULL ,
	CreateTime datetime NULL ,
	LastModifyTime datetime NULL ,
    Notes1 Memo  NULL ,
    Notes2 Memo  NULL ,
    Notes3 Memo  NULL 
) ";
                    // The lease staging table has already been created by this point and stays in
                    // place if this second CREATE throws.
                    DbHelperOleDb.ExecuteSql(CreateTable);
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.24' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.24') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    #endregion
                }
                catch (Exception E)
                {
                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    return 0;
                }

                return 1;
            }
            else if (DbValue < 125)//更新数据库到1.25
            {
                // Reached for version 1.24. This step creates image tables for the two staging
                // tables and then widens the staging tables themselves.
                try
                {
                    #region 更新数据库到版本1.25 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB
                    
                    string CreateTable = @"CREATE TABLE T_BZ_SiteHouseLeaseImages (
	Id counter primary key ,
	CustId long NOT NULL ,
	LeaId long NOT  NULL ,
	[Size] long  NULL ,
	Title text (255)  NULL ,
	Path text (100)  NULL ,
	FileName text (255)  NULL ,
	CreateTime datetime NULL ,
	CatalogId long NOT NULL ,
    RecordStatus long  NULL 
) ";
                    DbHelperOleDb.ExecuteSql(CreateTable);

                    // The trade image table also names its parent key LeaId; the 1.26 step moves
                    // those values into a TraId column and drops LeaId.
                    CreateTable = @"CREATE TABLE T_BZ_SiteHouseTradeImages (
	Id counter primary key ,
	CustId long NOT NULL ,
	LeaId long NOT  NULL ,
	[Size] long  NULL ,
	Title text (255)  NULL ,
	Path text (100)  NULL ,
	FileName text (255)  NULL ,
	CreateTime datetime NULL ,
	CatalogId long NOT NULL ,
    RecordStatus long  NULL 
) ";
                    DbHelperOleDb.ExecuteSql(CreateTable);
                    //售房信息室内配置字段
                    sql = "alter table T_BZ_SiteHouseTrade add column HouseFeatures Text(200) null ";
                    // These ALTERs rely on the staging tables created in the 1.24 step.
                    // HouseFeatures goes onto both tables, while UnitId, LeasePayway and Bail go
                    // only onto the lease table.
                    DbHelperOleDb.ExecuteSql(sql);
                    //租房信息室内配置字段
                    sql = "alter table T_BZ_SiteHouseLease add column HouseFeatures Text(200) null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_SiteHouseLease add column UnitId long null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_SiteHouseLease add column LeasePayway long null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_SiteHouseLease add column Bail long null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.25' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.25') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    #endregion
                }
                catch (Exception E)
                {
                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    return 0;
                }

                return 1;
            }
            else if (DbValue < 126)//更新数据库到1.26
            {
                // Reached for version 1.25. This step touches only the trade image table created
                // in the 1.25 step.
                try
                {
                    #region 更新数据库到版本1.26 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB
                    //售房信息图片表
                    sql = "alter table T_BZ_SiteHouseTradeImages add column TraId long not null ";
                    // The next three statements move LeaId to TraId: add TraId, copy every LeaId
                    // into it, then drop LeaId. The copy has to run before the drop, or the parent
                    // keys are lost.
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "update T_BZ_SiteHouseTradeImages set TraId=LeaId ";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_SiteHouseTradeImages drop column LeaId ";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.26' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.26') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    #endregion
                }
                catch (Exception E)
                {
                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    return 0;
                }

                return 1;
            }
            else if (DbValue < 127)//更新数据库到1.27
            {
                // Reached for version 1.26. This step changes the publish tables and the staging
                // tables.
                try
                {
                    #region 更新数据库到版本1.27 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB
                    //租房发布表中目标URL保存URL列表
                    sql = "ALTER  TABLE  T_BZ_HouseLeasePublish ALTER  COLUMN  TargetId ntext";
                    // TargetId on both publish tables is retyped to ntext, a long text type
                    // without the length cap of a Text(n) column.
                    DbHelperOleDb.ExecuteSql(sql);

                    sql = "ALTER  TABLE  T_BZ_HouseTradePublish ALTER  COLUMN  TargetId ntext";
                    DbHelperOleDb.ExecuteSql(sql);
                    //房源信息更多属性
                    sql = "alter table T_BZ_SiteHouseLease add column ImgNum long  null ";
                    // ImgNum and IsImport are added to both staging tables as nullable longs.
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_SiteHouseLease add column IsImport long  null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_SiteHouseTrade add column ImgNum long  null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_SiteHouseTrade add column IsImport long  null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    //更新版本
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.27' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.27') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    #endregion
                }
                catch (Exception E)
                {
                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    return 0;
                }

                return 1;
            }
            else if (DbValue < 128)//更新数据库到1.28
            {
                // Reached for version 1.27. This step makes no schema change and deletes only from
                // T_BZ_Sites.
                try
                {
                    #region 更新数据库到版本1.28 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB
                    //更新删除多余的发布网站.
                    sql = "delete from T_BZ_Sites where siteid>23  ";
                    // Removes every site row whose siteid is above 23; rows with siteid 23 or
                    // lower are kept.
                    DbHelperOleDb.ExecuteSql(sql);

                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.28' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.28') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    #endregion
                }
                catch (Exception E)
                {
                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    return 0;
                }

                return 1;
            }
            else if (DbValue < 129)//更新数据库到1.29
            {
                // Reached for version 1.28. This step creates the landlord lease and trade tables.
                // They repeat the staging-table columns, keep ShowUrl as the only URL column, and
                // include the fields the 1.25 and 1.27 steps added to the staging tables, plus
                // contact columns.
                try
                {
                    #region 更新数据库到版本1.29 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB
                    //租房中介

                    string CreateTable = @"CREATE TABLE T_BZ_LandlordHouseLease (
	Id counter primary key ,
	CustId long NOT NULL ,
	SiteHouseId text (100)  NULL ,
	SiteId long NOT  NULL ,
	SiteBuildingName text (255)  NULL ,
	SiteBuildingAddress text (255)  NULL ,
	SiteBuildingID text (100)  NULL ,
	BuildingId long  NULL ,
	HouseKind text (255)  NULL ,
	Title text (255)  NULL ,
	Room long NULL ,
    Holl long NULL ,
    Loo long NULL ,
    Cook long NULL ,
    Terrace long NULL ,
	Direction text (255)  NULL ,
    BirthYear long  NULL ,
    Area NUMERIC (18,2) NULL,
	Deck text (255)  NULL ,
	LeaseWay text (255)  NULL ,
    HouseFixings text (255)  NULL ,
	Price NUMERIC (18,2) NULL,
    Floor long  NULL ,
    FloorCount long  NULL ,
    ShowUrl Memo  NULL ,
	CreateTime datetime NULL ,
	LastModifyTime datetime NULL ,
    Notes1 Memo  NULL ,
    Notes2 Memo  NULL ,
    Notes3 Memo  NULL ,
    HouseFeatures text (200) NULL,
    UnitId long NULL ,
    LeasePayway long NULL ,
    Bail long NULL ,
    ImgNum long NULL ,
    IsImport long NULL ,
    HouseAddr Memo  NULL ,
    LinkMan text (255)  NULL ,
    LinkTel text (255)  NULL ,
    Mob text (255)  NULL ,
    QQ text (255)  NULL ,
    Eail text (255)  NULL ,
    MobIsImg bit  Null 
) ";
                    DbHelperOleDb.ExecuteSql(CreateTable);
                    CreateTable = @"CREATE TABLE T_BZ_LandlordHouseTrade (
	Id counter primary key ,
	CustId long NOT NULL ,
	SiteHouseId text (100)  NULL ,
	SiteId long NOT  NULL ,
	SiteBuildingName text (255)  NULL ,
	SiteBuildingAddress text (255)  NULL ,
	SiteBuildingID text (100)  NULL ,
	BuildingId long  NULL ,
	HouseKind text (255)  NULL ,
	Title text (255)  NULL ,
	Room long NULL ,
    Holl long NULL ,
    Loo long NULL ,
    Cook long NULL ,
    Terrace long NULL ,
	Direction text (255)  NULL ,
    BirthYear long  NULL ,
    Area NUMERIC (18,2) NULL,
	Deck text (255)  NULL ,
	LeaseWay text (255)  NULL ,
    HouseFixings text (255)  NULL ,
	Price NUMERIC (18,2) NULL,
    Floor long  NULL ,
    FloorCount long  NULL ,
    ShowUrl Memo  NULL ,
	CreateTime datetime NULL ,
	LastModifyTime datetime NULL ,
    Notes1 Memo  NULL ,
    Notes2 Memo  NULL ,
    Notes3 Memo  NULL ,
    HouseFeatures text (200) NULL,
    ImgNum long NULL ,
    IsImport long NULL ,
    HouseAddr Memo  NULL ,
    LinkMan text (255)  NULL ,
    LinkTel text (255)  NULL ,
    Mob text (255)  NULL ,
    QQ text (255)  NULL ,
    Eail text (255)  NULL ,
    MobIsImg bit  Null 
) ";
                    DbHelperOleDb.ExecuteSql(CreateTable);
                    //更新版本
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.29' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.29') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    #endregion
                }
                catch (Exception E)
                {
                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    return 0;
                }

                return 1;
            }
            else if (DbValue < 130)//更新数据库到1.30
            {
                // Reached for version 1.29. Every customer-site row is deleted before the two
                // supply tables are created.
                try
                {
                    #region 更新数据库到版本1.30 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB
                    //租房中介网站站点映射关系要求重新维护
                    sql = "delete from T_BZ_CustomerSite ";
                    DbHelperOleDb.ExecuteSql(sql);
                    //供求中介

                    string CreateTable = @"CREATE TABLE T_BZ_SupplyHouseInfoLease (
	Id counter primary key ,
	CustId long NOT NULL ,
	SiteSupId text (100)  NULL ,
	SiteId long NOT  NULL ,
	SiteBuildingName text (255)  NULL ,
	SiteBuildingAddress text (255)  NULL ,
	HouseKind text (255)  NULL ,
	Title text (255)  NULL ,
	RoomInfo text (255)  NULL ,
	Direction text (255)  NULL ,
    BirthYear text (255) NULL,
    Area text (255) NULL,
	Deck text (255)  NULL ,
	LeaseWay text (255)  NULL ,
    HouseFixings text (255)  NULL ,
	Price text (255) NULL,
    FloorInfo  text (255) NULL,
    ShowUrl Memo  NULL ,
	CreateTime datetime NULL ,
	LastModifyTime datetime NULL ,
    Notes1 Memo  NULL ,
    Notes2 Memo  NULL ,
    Notes3 Memo  NULL ,
    IsSucc bit  Null ,
    Cases  text (255) NULL,
    HouseFeatures text (200) NULL,
    LeasePayway  text (255) NULL,
    HouseAddr Memo  NULL ,
    LinkMan text (255)  NULL ,
    LinkTel text (255)  NULL ,
    Mob text (255)  NULL ,
    QQ text (255)  NULL ,
    Email text (255)  NULL ,
    MobIsImg bit  Null 
) ";
                    // Unlike the staging and landlord tables, the supply tables store room, area,
                    // price, year and floor data as 255-character text rather than numbers, and
                    // they add IsSucc and Cases.
                    DbHelperOleDb.ExecuteSql(CreateTable);
                    CreateTable = @"CREATE TABLE T_BZ_SupplyHouseInfoTrade (
	Id counter primary key ,
	CustId long NOT NULL ,
	SiteSupId text (100)  NULL ,
	SiteId long NOT  NULL ,
	SiteBuildingName text (255)  NULL ,
	SiteBuildingAddress text (255)  NULL ,
	HouseKind text (255)  NULL ,
	Title text (255)  NULL ,
	RoomInfo text (255)  NULL ,
	Direction text (255)  NULL ,
    BirthYear text (255) NULL,
    Area text (255) NULL,
	Deck text (255)  NULL ,
	LeaseWay text (255)  NULL ,
    HouseFixings text (255)  NULL ,
	Price text (255) NULL,
    FloorInfo  text (255) NULL,
    ShowUrl Memo  NULL ,
	CreateTime datetime NULL ,
	LastModifyTime datetime NULL ,
    Notes1 Memo  NULL ,
    Notes2 Memo  NULL ,
    Notes3 Memo  NULL ,
    IsSucc bit  Null ,
    Cases  text (255) NULL,
    HouseFeatures text (200) NULL,
    LeasePayway  text (255) NULL,
    HouseAddr Memo  NULL ,
    LinkMan text (255)  NULL ,
    LinkTel text (255)  NULL ,
    Mob text (255)  NULL ,
    QQ text (255)  NULL ,
    Email text (255)  NULL ,
    MobIsImg bit  Null 
) ";
                    DbHelperOleDb.ExecuteSql(CreateTable);
                    //更新版本
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.30' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.30') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    #endregion
                }
                catch (Exception E)
                {
                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    return 0;
                }

                return 1;
            }
            else if (DbValue < 131)//更新数据库到1.31
            {
                // Reached for version 1.30. BuildingID is retyped to long, and then every building
                // row is deleted.
                try
                {
                    #region 更新数据库到版本1.31 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB
                    //楼盘ID统一为Long型
                    sql = "ALTER  TABLE  T_BZ_Building ALTER  COLUMN  BuildingID long ";
                    DbHelperOleDb.ExecuteSql(sql);
                    //伏笔删除楼盘表
                    sql = "delete from T_BZ_Building ";
                    DbHelperOleDb.ExecuteSql(sql);
                    //更新版本
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.31' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.31') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    #endregion
                }
                catch (Exception E)
                {
                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    return 0;
                }

                return 1;
            }
            else if (DbValue < 132)//更新数据库到1.32
            {
                // Reached for version 1.31. This step repeats the full delete of T_BZ_CustomerSite
                // from the 1.30 step and changes no schema.
                try
                {
                    #region 更新数据库到版本1.32 create sql 语句批量更新，Note:紧限2001以上版本支持及MDB,CMDB
                    //租房中介网站站点映射关系要求重新维护
                    sql = "delete from T_BZ_CustomerSite ";
                    DbHelperOleDb.ExecuteSql(sql);
                    //更新版本
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";
                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.32' where VarName='" + vDbVarName + "' ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.32') ";
                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    #endregion
                }
                catch (Exception E)
                {
                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    return 0;
                }

                return 1;
            }
            else if (DbValue<133)//更新数据库到1.33

            {
                // Reached for version 1.32. In this step and the 1.34 and 1.35 steps, the catch
                // returns 0 without writing the error log.
                try{

                //租房图片发布记录表的字段调整
                sql="alter table T_BZ_HouseLeaseImgPublish drop constraint CatalogId ";

                // The constraint named CatalogId is dropped first. The next statement then removes
                // the CatalogId column together with CreateTime, IP and RecordStatus.
                DbHelperOleDb.ExecuteSql(sql);
                sql="alter table T_BZ_HouseLeaseImgPublish drop CreateTime,IP,CatalogId,RecordStatus ";

                DbHelperOleDb.ExecuteSql(sql);
                //更新版本
                sql="select VarName from T_BZ_Var where VarName='"+vDbVarName+"'";

                if(DbHelperOleDb.GetSingle(sql)!=null)
                {
                    sql="update T_BZ_Var set VarValue='1.33' where VarName='"+vDbVarName+"' ";

                    DbHelperOleDb.ExecuteSql(sql);
                }
                else
                {
                    sql="insert into  T_BZ_Var (VarName,VarValue) Values('"+vDbVarName+"','1.33') ";

                    DbHelperOleDb.ExecuteSql(sql);
                }

                }
                catch(Exception)
                {
                    return 0;
                }

                return 1;
            }
            else if(DbValue<134)
            {
                // Reached for version 1.33. CooperationType (default 1) and CooperationContent are
                // added to both the trade and lease house tables.
                try
                {

                    //租房合作类型
                    sql = "alter table T_BZ_HouseTrade add column CooperationType long  null default 1 ";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_HouseTrade add column CooperationContent text(200) null";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_HouseLease add column CooperationType long  null default 1 ";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_HouseLease add column CooperationContent text(200) null";
                    DbHelperOleDb.ExecuteSql(sql);
                    //更新版本
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";

                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.34' where VarName='" + vDbVarName + "' ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.34') ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                }
                catch (Exception)
                {
                    return 0;
                }

                return 1;
            }
            else if (DbValue < 135)
            {
                // Reached for version 1.34. DefImg, default 0, is added to both image tables. This
                // is the last step that returns 1 after running alone.
                try
                {

                    //租房图片是否默认
                    sql = "alter table T_BZ_HouseLeaseImages add column DefImg int null default 0 ";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_HouseTradeImages add column DefImg int null default 0";
                    DbHelperOleDb.ExecuteSql(sql);
                    //更新版本
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";

                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.35' where VarName='" + vDbVarName + "' ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.35') ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                }
                catch (Exception)
                {
                    return 0;
                }

                return 1;
            }
            else if (DbValue<136)
            {
                // Reached for version 1.35. This branch has no return on success, so execution
                // continues into the 1.37, 1.38, 1.40 and 1.41 steps below, and the call ends with
                // 2.
                try
                {

                    //楼宇映射关系表
                    sql = @"create table T_BZ_BuildingMapping
  (
   Id counter primary key,
   CustId long not null,
   SiteId long not null,
   RegionCode text(100) null,
   BuildingId long not null,
   SiteBuildingId  text(255) null,
   SiteBuildingName text(255) not null,
   SiteBuildingAddress text(255) not null,
   Source  int not null,
   InsertTime text(255) not null,
   LastModify text(255) not null,
   RecordStates int not null,
   Remark text(255)
   )";
                    // The mapping table gets an auto-increment Id. Its names, address, Source,
                    // InsertTime, LastModify and RecordStates are required, and its two times are
                    // stored as text.
                    DbHelperOleDb.ExecuteSql(sql);
                    //楼宇表增加一个客户字符
                    sql = "alter table T_BZ_Building add column CustId long not null ";
                    // CustId is added to the building table as a required long.
                    DbHelperOleDb.ExecuteSql(sql);

                    //更新版本
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";

                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.36' where VarName='" + vDbVarName + "' ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.36') ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                }
                catch (Exception E)
                {
                    // On failure 0 is returned and the later steps are skipped. On success no
                    // return is taken, so the if blocks below run.
                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    return 0;
                }
            }
            // From here the steps are separate if statements rather than an else-if chain, and
            // none of them returns on success. Because DbValue stays fixed and the thresholds
            // rise, once one test passes, every later one passes too. Example: DbValue 138 skips
            // this step and the 1.38 step, runs the 1.40 and 1.41 steps, and returns 2.
            if (DbValue < 137)//更新数据库到1.37
            {
                try
                {

                    //楼宇映射关系表
                    sql = @"delete from T_BZ_BuildingMapping";
                    // The mapping table is emptied first, so SupplyTime is added as a NOT NULL
                    // text column to a table with no rows.
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_BuildingMapping add column SupplyTime Text(255) not null ";
                    DbHelperOleDb.ExecuteSql(sql);

                    //更新版本
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";

                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.37' where VarName='" + vDbVarName + "' ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.37') ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                }
                catch (Exception E)
                {

                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    
                    return 0;
                }
            }
            if (DbValue < 138)//更新数据库到1.38
            {
                try
                {
                    // Traffic and Remark are added to the building table as Memo columns before
                    // the template table is created.
                    sql = "alter table T_BZ_Building add column Traffic Memo null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "alter table T_BZ_Building add column Remark Memo null ";
                    DbHelperOleDb.ExecuteSql(sql);
                    // LastModify is created here as a Date column; the 1.40 step clears the table
                    // and retypes that column to text.
                    sql = @"CREATE TABLE T_BZ_HouseTemplate (
	Id counter primary key,
	TemplateName varchar(50) NOT NULL,
	TemplateValue Memo NOT NULL,
	HouseType Int NOT NULL,
	RemarkType Int NOT NULL,
	Status Int NOT  NULL,
	TemplateType Int NOT NULL,
	TemplateLenth Int NOT  NULL,
	LastModify Date NOT NULL,
	Remark Memo NULL
    ) ";
                    DbHelperOleDb.ExecuteSql(sql);
                    //更新版本
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";

                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.38' where VarName='" + vDbVarName + "' ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.38') ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                }
                catch (Exception E)
                {
                    // A failure here leaves DbVer at 1.37 if the 1.37 step ran earlier in this
                    // call, so the next call starts again at this step.
                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    return 0;
                }

            }
            if (DbValue < 140)//更新数据库到1.40
            {
                try
                {
                    // Templates are deleted before LastModify is changed from Date to nullable
                    // Text(50), so the retype runs on an empty table.
                    sql = "delete from T_BZ_HouseTemplate";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = @"alter table T_BZ_HouseTemplate alter column LastModify Text(50) null";
                    DbHelperOleDb.ExecuteSql(sql);
                    //更新版本
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";

                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.40' where VarName='" + vDbVarName + "' ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.40') ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                }
                catch (Exception E)
                {
                    // A failure here leaves DbVer at whatever the last completed step wrote, and
                    // the 1.41 step does not run in this call.
                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    return 0;
                }

            }
            if (DbValue < 141)//更新数据库到1.41
            {
                try
                {
                    // Every lease and trade publish record is deleted; this step makes no schema
                    // change.
                    sql = "delete from T_BZ_HouseLeasePublish";
                    DbHelperOleDb.ExecuteSql(sql);
                    sql = "delete from T_BZ_HouseTradePublish";
                    DbHelperOleDb.ExecuteSql(sql);
                    //更新版本
                    sql = "select VarName from T_BZ_Var where VarName='" + vDbVarName + "'";

                    if (DbHelperOleDb.GetSingle(sql) != null)
                    {
                        sql = "update T_BZ_Var set VarValue='1.41' where VarName='" + vDbVarName + "' ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                    else
                    {
                        sql = "insert into  T_BZ_Var (VarName,VarValue) Values('" + vDbVarName + "','1.41') ";

                        DbHelperOleDb.ExecuteSql(sql);
                    }
                }
                catch (Exception E)
                {
                    PubFunction.Functions.WriteErrorLog(E.ToString());
                    return 0;
                }
            }
            // 2 means no further step remains. It is returned when every step that applied from
            // 1.36 onward succeeded, or at once when DbValue is already 141 or higher.
            return 2;
        }
    }
}
