using System.Windows.Forms;

namespace ClientService
{
    /// <summary>
    /// Members are numbered from 0 in declaration order, so inserting or reordering shifts every
    /// later member's number. Add new tasks at the end.
    /// </summary>
    public enum AsyncTaskEnum
    {
        None,   // 无操作
        DownGeneral,    //下载通用代码 
        DownRegion,
        DownConfigCard, // 下载参数配置
        DownBuilding,   //下载楼盘
        CheckLeaseHouse, // 检查相应的租房
        CheckTradeHouse,        //检查相应的卖房
        CheckLeaseHousePublish,
        CheckTradeHousePublish,    
        DownHouseTrade,  // 下载卖房
        DownHouseLease,  //下载租房
        DownHouseTradePublish,   // 下载卖房发布
        DownHouseLeasePublish,  //下载租房发布
        DownHouseTradeImgInfo,   //下载卖房发布的图片基本信息
        DownHouseLeaseImgInfo,  //下载租房发布的图片基本信息
        DownHouseTradeImgPublish, //下载卖房发布的图片
        DownHouseLeaseImgPublish, // 下载租房发布的图片
        DownHouseTemplate, // 下载管家对应的发布模板
        LoadSiteHouseManager, // 远程链接下载
        DownTopHouseTradePublish,   // 下载置顶卖房发布
        DownTopHouseLeasePublish,  //下载置顶租房发布
        DownTopHouseTradeImgInfo,   //下载置顶卖房发布的图片基本信息
        DownTopHouseLeaseImgInfo,  //下载置顶租房发布的图片基本信息
        DownTopHouseTradeImgPublish, //下载置顶卖房发布的图片
        DownTopHouseLeaseImgPublish, // 下载置顶租房发布的图片
    }
    /// <summary>
    /// NoProcess is 0, so any unassigned field of this type starts in that state.
    /// </summary>
    public enum AsyncTaskStateEnum
    {
        NoProcess,  // 任务未进行
        Processing, // 任务正在进行中
        Processed,  // 任务已经完成
    }
}
