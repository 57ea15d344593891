using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace RALLEREL.MES
{
    [Guid("CD971431-4D28-4F26-986C-0D238066936C")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMESHelper
    {

        #region 通用接口1

        /// <summary>
        /// 查询工单是否通过制程.校验成功返回true,流程检测没通过返回false
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="iResCode"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        [DispId(14)]
        bool CheckRoutePassed(string iSN, string iResCode, out string oErrMessage);

        /// <summary>
        /// 根据SN查询工单号
        /// </summary>
        /// <param name="iSN"></param>
        /// <returns></returns>
        bool GetRcardMOInfo(string iSN, out string oMoCode, out string oErrMessage);

        /// <summary>
        /// 判断用户是否有权限操作该制程
        /// </summary>
        /// <param name="iUserCode"></param>
        /// <param name="iResCode"></param>
        /// <returns></returns>
        bool CheckUserAndResourcePassed(string iUserCode, string iResCode, string iPassWord, out string oErrMessage);

        #endregion

        #region 通用接口2

        /// <summary>
        ///查询地址
        /// </summary>
        /// <param name="iSN"></param>
        /// <returns></returns>
        bool GetAddressRangeByMO(string iSN, out string oWIFI, out string oBT, out string oCode1, out string oCode2, out string oCdoe3, out string oErrMessage);

        /// <summary>
        /// 地址写入
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="iWIFI"></param>
        /// <param name="iBT"></param>
        /// <param name="iCode1"></param>
        /// <param name="iCode2"></param>
        /// <param name="iCode3"></param>
        /// <param name="oErrorMessage"></param>
        /// <returns></returns>
        bool SetAddressInfo(string iSN, string iWIFI, string iBT, string iCode1, string iCode2, string iCode3, out string oErrorMessage);

        #endregion

        #region  通用接口3

        /// <summary>
        /// 生产测试数据上报
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="iTestResult"></param>
        /// <param name="iResCode"></param>
        /// <param name="iTestDetail"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        bool SetTestDetail(string iSN, string iTestResult, string iResCode, string[] iTestDetail, out string oErrMessage);

        #endregion

        #region  通用接口4

        /// <summary>
        /// 获取IEMI和网络号
        /// </summary>
        /// <param name="iSnCode"></param>
        /// <param name="iIMEI1"></param>
        /// <param name="iNetCode"></param>
        /// <param name="oIMEI1"></param>
        /// <param name="oIMEI2"></param>
        /// <param name="oMEID"></param>
        /// <param name="oNetCode"></param>
        /// <param name="oPSN"></param>
        /// <param name="oID1"></param>
        /// <param name="oID2"></param>
        /// <param name="oID3"></param>
        /// <param name="oID4"></param>
        /// <param name="oID5"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        bool GetMEIOrNetCodeRange(string iSnCode, string iIMEI1, string iNetCode, out string oIMEI1, out string oIMEI2, out string oMEID, out string oNetCode, out string oPSN, out string oID1, out string oID2, out string oID3, out string oID4, out string oID5, out string oErrMessage);

        /// <summary>
        /// 写入IMEI码
        /// </summary>
        /// <param name="iSnCode"></param>
        /// <param name="iIMEI1"></param>
        /// <param name="iIMEI2"></param>
        /// <param name="iIMEI3"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        bool SetIMEIInfo(string iSnCode, string iIMEI1, string iIMEI2, string iIMEI3, out string oErrMessage);

        #endregion

        #region 通用接口5

        /// <summary>
        /// 写入KEY
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="iKey1"></param>
        /// <param name="iKey2"></param>
        /// <param name="iKey3"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        bool SetKeyInfo(string iSN, string iKey1, string iKey2, string iKey3, out string oErrMessage);

        #endregion

        #region 通用接口6

        /// <summary>
        /// 读取暂存资料,条码为SN或TSN
        /// </summary>
        /// <param name="iSnCode"></param>
        /// <param name="oWIFI"></param>
        /// <param name="oBT"></param>
        /// <param name="oCode1"></param>
        /// <param name="oCode2"></param>
        /// <param name="oCode3"></param>
        /// <param name="oIMEI1"></param>
        /// <param name="oIMEI2"></param>
        /// <param name="oMEID"></param>
        /// <param name="oNetCode"></param>
        /// <param name="oPSN"></param>
        /// <param name="oID1"></param>
        /// <param name="oID2"></param>
        /// <param name="oID3"></param>
        /// <param name="oID4"></param>
        /// <param name="oID5"></param>
        /// <param name="oErrorMessage"></param>
        /// <returns></returns>
        bool GetMobileAllInfo(string iSnCode, out string oWIFI, out string oBT, out string oCode1, out string oCode2, out string oCode3, out string oIMEI1, out string oIMEI2, out string oMEID, out string oNetCode, out string oPSN, out string oID1, out string oID2, out string oID3, out string oID4, out string oID5, out string oErrorMessage);

        #endregion

        #region 通用接口7

        /// <summary>
        /// 手机数据入库
        /// </summary>
        /// <param name="iTSN"></param>
        /// <returns></returns>
        bool SetMobileData(string iTSN, string iSN, string iSourceCode, string iOperator, string iResult, string iErrCode, string flag, out string oErrorMessage);

        #endregion

        #region 通用接口8

        /// <summary>
        /// 更新站点过站数据
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="iResCode"></param>
        /// <param name="iOperator"></param>
        /// <param name="iResult"></param>
        /// <param name="iErrCode"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        bool SetPcbaData(string iSN, string iResCode, string iOperator, string iResult, string iErrCode, out string oErrMessage);

        #endregion

        #region 通用接口9

        /// <summary>
        /// 确认SN是否对应该工单
        /// </summary>
        /// <param name="iMO"></param>
        /// <param name="iSN"></param>
        /// <param name="iResCode"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        bool GoMo(string iMO, string iSN, string iResCode, out string oErrMessage);

        #endregion
        #region 通用接口10

        /// <summary>
        /// 获取SN软件版本
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="oSoftVersion"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        bool GetSoftVersion(string iSN, out string oSoftVersion, out string oErrMessage);

        #endregion

        #region 通用接口11
        /// <summary>
        /// GetSNAllInfo获取SN关联数据
        /// </summary>
        /// <param name="iSN"></param>
        /// <param name="oMakeCode"></param>
        /// <param name="oSaleCode"></param>
        /// <param name="oProdType"></param>
        /// <param name="oSoftVersion1"></param>
        /// <param name="oSoftVersion2"></param>
        /// <param name="oSoftVersion3"></param>
        /// <param name="oMaterialCode1"></param>
        /// <param name="oMaterialCode2"></param>
        /// <param name="oMaterialCode3"></param>
        /// <param name="oMaterialCode4"></param>
        /// <param name="oMaterialCode5"></param>
        /// <param name="oMAC"></param>
        /// <param name="oBT"></param>
        /// <param name="oIMEI1"></param>
        /// <param name="oIMEI2"></param>
        /// <param name="oIMEI3"></param>
        /// <param name="oMEID"></param>
        /// <param name="oNetCode"></param>
        /// <param name="oPSN"></param>
        /// <param name="oID1"></param>
        /// <param name="oID2"></param>
        /// <param name="oID3"></param>
        /// <param name="oItem1"></param>
        /// <param name="oItem2"></param>
        /// <param name="oItem3"></param>
        /// <param name="oItem4"></param>
        /// <param name="oErrMessage"></param>
        /// <returns></returns>
        bool GetSNAllInfo(string iSN, out string oMakeCode, out string oSaleCode, out string oProdType, out string oSoftVersion1, out string oSoftVersion2, out string oSoftVersion3, out string oMaterialCode1, out string oMaterialCode2, out string oMaterialCode3, out string oMaterialCode4, out string oMaterialCode5, out string oMAC, out string oBT, out string oIMEI1, out string oIMEI2, out string oIMEI3, out string oMEID, out string oNetCode, out string oPSN, out string oID1, out string oID2, out string oID3, out string oItem1, out string oItem2, out string oItem3, out string oItem4, out string oErrMessage);
        #endregion
    }
}
