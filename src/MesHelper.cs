/*
 * Exposes manufacturing-execution operations to COM clients over an Oracle database. These cover
 * checking whether a serial number may pass a station, validating operators against resources,
 * allocating and saving device identifiers, recording test details and finishing steps. Each
 * public method validates its input, then either calls a stored procedure through CallProcedure,
 * which copies output parameters back into a string array, or builds SQL text with EscapeSqlValue
 * and runs it through the query helpers. The helpers share one connection field and open it on
 * demand through Reconnect. Most of them replace the connection after a failure and retry once, so
 * later calls run on the replacement. Results come back as a bool plus an out error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.ComponentModel;
using Oracle.ManagedDataAccess.Client;
using System.Runtime.InteropServices;

namespace RALLEREL.MES
{
    /// <summary>
    /// ClassInterfaceType.None stops the runtime from generating a class interface, so COM clients
    /// reach the members through the IMESHelper interface the class implements; the ProgId is the
    /// name they create it by.
    /// </summary>
    [GuidAttribute("707D771D-AA71-4BC1-B2DA-05CBBA868362")]//接口的唯一标识
    [ComSourceInterfaces(typeof(IMESHelper))]//COM调用接口
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("DllService.MESHelper")]//供VB调用的别名，New DllService.MESHelper
    public class MESHelper : IMESHelper
    {
        /// <summary>
        /// Shared by the query helpers and by CallProcedure; it starts closed, is opened on first
        /// use by Reconnect, and is replaced by a new instance whenever a helper's first attempt
        /// throws, so a later call uses whichever connection the last retry left.
        /// </summary>
        private OracleConnection connection;
        /// <summary>
        /// Reused by several public methods to build SQL text; each clears it (Clear or Length = 0)
        /// before appending, since leftover text would become part of the next statement.
        /// </summary>
        private StringBuilder sql = new StringBuilder();
        /// <summary>
        /// Holds the per-code insert statements that SetStepFinish hands to ExecuteSQLTran as one
        /// batch.
        /// </summary>
        private List<string> sqls = new List<string>();

        /// <summary>
        /// The MES_CONNECTIONSTRING environment variable wins when it is set, otherwise the
        /// built-in string is used; every reconnect and every ExecuteSQLTran connection is built
        /// from this same value.
        /// </summary>
        private string ConnectionStrings = Environment.GetEnvironmentVariable("MES_CONNECTIONSTRING") ?? "Data Source=203.0.113.10/orcl;User ID=MES_TEST;PassWord=<password>;";

        /// <summary>
        /// Holds the most recent command; each helper overwrites it before running, so it carries
        /// nothing from one call to the next.
        /// </summary>
        private OracleCommand command = null;

        /// <summary>
        /// 构造方法
        /// </summary> 
        public MESHelper()
        {
            // Only constructs the connection; no database round trip happens until the first
            // helper call opens it.
            connection = new OracleConnection(ConnectionStrings);
        }
        #region 过站校验

        /// <summary>
        /// 用于检测某个SN是否可以进行生产
        /// </summary>
        /// <param name="iSN">序列号</param>
        /// <param name="iResCode">资源编码</param>
        /// <param name="oErrMessage">传出错误信息</param>
        /// <returns>解释见错误代码</returns>
        [Description("验证登陆信息")]
        public bool CheckRoutePassed(string iSN, string iResCode, out string oErrMessage)
        {
            // Only the empty string is rejected here; everything else is left to the procedure and
            // the serial lookups below.
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            string msid = "";
            oErrMessage = "";
            // Inputs and outputs share one array because CallProcedure binds every entry as an
            // InputOutput parameter in this order and writes the values back by index, so index 5
            // receives v_o_msid and index 6 v_o_errmsg.
            string[] param = new string[] { "", iResCode, iSN, "", "", "", oErrMessage };
            string[] pramName = new string[] { "v_i_macode", "v_i_sourcecode", "v_i_sncode", "v_i_usercode", "v_o_macode", "v_o_msid", "v_o_errmsg" };
            CallProcedure("CS_CHECKSTEPSNANDMACODE", pramName, ref param);
            msid = param[5]; oErrMessage = param[6];
            // When the procedure yields no serial id, the newest makeserial id is looked up for
            // the SN itself and for any SN linked to it in makesnrelation in either direction; for
            // example, if A is recorded as the beforesn of B, querying with B also finds rows
            // stored under A.
            if (msid == "" || msid == null || msid == "null")
            {
                //如果序列号无当前资源，则寻找相应的设备
                sql.Clear();
                sql.Append("select max(ms_id) from makeserial  where ms_sncode in (select '" + EscapeSqlValue(iSN) + "' from dual union select sn from makesnrelation where ");
                sql.Append(" beforesn = '" + EscapeSqlValue(iSN) + "' and sn <> ' ' union select beforesn from makesnrelation where sn='" + EscapeSqlValue(iSN) + "' and beforesn<>' ')");
                DataTable dt = (DataTable)ExecuteSql(sql.ToString(), "select");
                // max over no matching rows still returns one row holding NULL, so Rows[0] exists
                // and msid becomes the empty string instead of throwing.
                msid = dt.Rows[0][0].ToString();
            }
            // With an empty msid the comparison ms_id='' matches no row, because Oracle treats ''
            // as NULL, so status and both step codes stay empty.
            DataTable dtMake = (DataTable)ExecuteSql("select ms_status,ms_stepcode,ms_nextstepcode from makeserial where ms_id='" + EscapeSqlValue(msid) + "'", "select");
            string status = "", stepcode = "", nextstepcode = "";
            if (dtMake.Rows.Count > 0)
            {
                status = dtMake.Rows[0]["ms_status"].ToString();
                stepcode = dtMake.Rows[0]["ms_stepcode"].ToString(); nextstepcode = dtMake.Rows[0]["ms_nextstepcode"].ToString();
            }
            string sourcestepcode = GetStepCodeBySource(iResCode);
            // A serial whose next step is set must be collected at a resource of exactly that
            // step; this rejection overrides whatever the procedure reported. An empty next step
            // skips the check.
            if (nextstepcode != "" && nextstepcode != sourcestepcode)
            {
                oErrMessage = "序列号下一工序" + nextstepcode + ",前岗位资源不允许采集";
                return false;
            }
            // && binds tighter than ||, so this passes when the procedure reported no error, or
            // when the serial has status 3 (set by SetStepFinish after an NG) and the resource
            // belongs to the serial's current step; in the second case a procedure error still
            // returns true and its text is cleared.
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null" || status == "3" && sourcestepcode == stepcode)
            {
                if (status == "3") oErrMessage = "";
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获取工单软件版本
        /// </summary>
        /// <param name="iSN">序列号</param>
        /// <param name="oSoftVersion">出参：工单软件版本</param>
        /// <param name="oErrMessage">错误信息</param>
        /// <returns>解释见错误代码</returns>
        [Description("获取工单软件版本")]
        public bool GetSoftVersion(string iSN, out string oSoftVersion, out string oErrMessage)
        {
            string iMO = "";//传入：工单 For 校验工单和SN的有效性
            oErrMessage = "";
            oSoftVersion = "";
            // The SN must resolve to a work order first; the lookup's failure message is passed
            // straight through.
            if (!GetRcardMOInfo(iSN, out iMO, out oErrMessage))
                return false;
            // An absent make row gives an empty string and a database NULL also prints as empty,
            // so a missing version still returns true with an empty oSoftVersion.
            oSoftVersion = getFieldDataByCondition("make", "ma_softversion", "ma_code='" + EscapeSqlValue(iMO) + "'").ToString();
            return true;
        }

        /// <summary>
        /// 用於驗證用戶名密碼
        /// </summary>
        /// <param name="iUserCode">用戶名</param>
        /// <param name="iPassWord">密碼</param>
        /// <param name="oErrorMessage">錯誤訊息</param>
        /// <returns></returns>
        private bool CheckUserLogin(string iUserCode, string iPassWord, out string oErrorMessage)
        {
            oErrorMessage = "";
            // The :UserName and :PassWord placeholders are bound from the extra ExecuteSql
            // arguments in the order they appear in the text, so the argument order must follow
            // the placeholder order.
            string SQL = "select em_code from employee where em_code=:UserName and em_password =:PassWord";
            DataTable dt = (DataTable)ExecuteSql(SQL, "select", iUserCode, iPassWord);

            // Any matching row is enough; several rows with the same code and password still count
            // as one success.
            if (dt.Rows.Count > 0)
                return true;
            oErrorMessage = "用户名或者密码不正确!";
            return false;
        }
        /// <summary>
        /// 此方法用于验证用户及填写站别信息是否正确
        /// </summary>
        /// <param name="iUserCode">用户名</param>
        /// <param name="iResCode">资源编码</param>
        /// <param name="iPassWord">密码</param>
        /// <param name="oErrMessage">错误信息</param>
        /// <returns>返回错误信息参考错误代码</returns>
        [Description("验证用户身份信息和岗位资源")]
        public bool CheckUserAndResourcePassed(string iUserCode, string iResCode, string iPassWord, out string oErrMessage)
        {
            oErrMessage = "";
            // All three values are required before any query runs.
            if (iUserCode == "" || iPassWord == "" || iResCode == "")
            {
                oErrMessage = "用户名,密码,岗位资源必须填写";
                return false;
            }
            // A failed login leaves CheckUserLogin's message in oErrMessage and falls through to
            // the final return false.
            if (CheckUserLogin(iUserCode, iPassWord, out oErrMessage))
            {
                string SQL = "select em_code,em_type,em_name from employee where em_code=:UserName ";//table(Employee cs$Empgroup)
                // Only the user code is passed, matching the single :UserName placeholder; the
                // trailing space ends the parsed parameter name.
                DataTable dtTemp = (DataTable)ExecuteSql(SQL, "select", iUserCode);

                if (dtTemp.Rows.Count > 0)
                {
                    string em_name = dtTemp.Rows[0]["em_name"].ToString();
                    string em_type = dtTemp.Rows[0]["em_type"].ToString();
                    if (iResCode == "")
                    {
                        oErrMessage = "岗位资源不允许为空";
                        return false;
                    }
                    // Users of type admin may use any resource that exists with status AUDITED;
                    // group membership is not consulted for them.
                    if (em_type == "admin")
                    {
                        if (CheckExist("Source", "sc_code='" + EscapeSqlValue(iResCode) + "' and sc_statuscode='AUDITED'"))
                        {
                            return true;
                        }
                        else
                        {
                            oErrMessage = "岗位资源编号错误或者未审核！";
                            return false;
                        }
                    }
                    // Other users are checked through their groups: cs$empgroup gives the groups,
                    // cs$userresource the resources each group may use, and source limits them to
                    // AUDITED resources. Every matching row is fetched, unlike
                    // getFieldsDataByCondition, which stops at one.
                    dtTemp = getFieldsDatasByCondition("cs$empgroup left join cs$userresource on ur_groupcode=eg_groupcode left join source on ur_resourcecode=sc_code", new string[] { "ur_resourcecode" }, "eg_emcode = '" + EscapeSqlValue(iUserCode) + "' and sc_statuscode='AUDITED'");
                    if (dtTemp.Rows.Count > 0)
                    {
                        // Linear scan for an exact, case-sensitive match of the resource code; the
                        // first match returns true.
                        for (int i = 0; i < dtTemp.Rows.Count; i++)
                        {
                            if (dtTemp.Rows[i]["ur_resourcecode"].ToString() == iResCode)
                                return true;
                        }
                        // Reached when the user has audited resources but none equals iResCode, as
                        // opposed to the else branch, where the join returned no audited resource
                        // at all.
                        oErrMessage = "用户不处于当前资源所属分组!";
                    }
                    else
                        oErrMessage = "岗位资源编号错误或者未审核！";
                }
                else
                    oErrMessage = "用户不存在!";
            }
            return false;
        }
        #endregion
        #region 接口方法
        /// <summary>
        /// 获取BT和Mac 
        /// </summary>
        /// <param name="iSN">序列号</param>
        /// <param name="oWIFI">返回:WIFI地址</param>
        /// <param name="oBT">返回：蓝牙地址</param>
        /// <param name="oCode1">返回：其它码1</param>
        /// <param name="oCode2">返回：其它码2</param>
        /// <param name="oCdoe3">返回：其它码3</param>
        /// <param name="oErrMessage">返回错误信息</param>
        /// <returns></returns>
        [Description("分配Mac地址和BT地址")]
        public bool GetAddressRangeByMO(string iSN, out string oWIFI, out string oBT, out string oCode1, out string oCode2, out string oCdoe3, out string oErrMessage)
        {
            oWIFI = ""; oBT = ""; oCode1 = ""; oCode2 = ""; oCdoe3 = "";
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = ""; string iMO = "";
            // The result is not checked; when the SN has no work order, iMO stays empty and the
            // lookup's message becomes the starting value of v_o_errmsg, which the procedure's
            // output then replaces.
            GetRcardMOInfo(iSN, out iMO, out oErrMessage);
            // The order must follow the procedure's parameter list, since CallProcedure binds by
            // position; outputs come back at indexes 2 to 6 and the error at 7.
            string[] param = new string[] { iSN, iMO, oWIFI, oBT, oCode1, oCode2, oCdoe3, oErrMessage };
            string[] pramName = new string[] { "v_i_sncode", "v_i_macode", "v_o_mac", "v_o_bt", "v_o_code1", "v_o_code2", "v_o_code3", "v_o_errmsg" };
            CallProcedure("CS_GETADDRESSBYMAKECODE", pramName, ref param);
            oWIFI = param[2]; oBT = param[3]; oCode1 = param[4]; oCode2 = param[5]; oCdoe3 = param[6];
            oErrMessage = param[7];
            // The literal text null is treated as success alongside empty and null, as in the
            // other procedure wrappers.
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null")
                return true;
            return false;
        }
        /// <summary>
        /// 获取IMEI，网标范围
        /// </summary>
        /// <param name="iSN">序列号(MES里面使用)</param>
        /// <param name="iIMEI1">指定IMEI(不是预分配附表)</param>
        /// <param name="iNetCode">指定IMEI(在分配附表中有)</param>
        /// <param name="oIMEI1">返回：oIMEI1</param>
        /// <param name="oIMEI2">返回：oIMEI2</param>
        /// <param name="oMEID">返回：MEID</param>
        /// <param name="oNetCode">返回：网标</param>
        /// <param name="oPSN">返回：PSN</param>
        /// <param name="oID1">返回：其它ID1</param>
        /// <param name="oID2">返回：其它ID2</param>
        /// <param name="oID3">返回：其它ID3</param>
        /// <param name="oID4">返回：其它ID4</param>
        /// <param name="oID5">返回：其它ID5</param>
        /// <returns></returns>
        [Description("获取IMEI，网标信息")]
        public bool GetMEIOrNetCodeRange(string iSN, string iIMEI1, string iNetCode, out string oIMEI1, out string oIMEI2, out string oMEID, out string oNetCode, out string oPSN, out string oID1, out string oID2, out string oID3, out string oID4, out string oID5, out string oErrMessage)
        {
            oIMEI1 = ""; oIMEI2 = ""; oMEID = ""; oNetCode = ""; oPSN = "";
            oID1 = ""; oID2 = ""; oID3 = ""; oID4 = ""; oID5 = "";
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";
            // Index 1 (v_i_macode) is sent empty, so this method passes the procedure no work
            // order; index 6 holds v_o_imei3, which is not copied to any out parameter.
            string[] param = new string[] { iSN, "", iIMEI1, iNetCode, oIMEI1, oIMEI2, "", oMEID, oNetCode, oPSN, oID1, oID2, oID3, oErrMessage };
            string[] pramName = new string[] { "v_i_sncode", "v_i_macode", "v_i_imei", "v_i_netcode", "v_o_imei1", "v_o_imei2", "v_o_imei3", "v_o_meid", "v_o_netcode", "v_o_psn", "v_o_id1", "v_o_id2", "v_o_id3", "v_o_errmsg" };
            CallProcedure("CS_GETIMEIORNETCODERANGE", pramName, ref param);
            // Outputs are picked by index: 4 and 5 for the two IMEIs, 7 for MEID, 8 for the net
            // code, 9 for PSN and 10 to 12 for the three IDs.
            oIMEI1 = param[4]; oIMEI2 = param[5]; oMEID = param[7]; oNetCode = param[8]; oPSN = param[9];
            oID1 = param[10]; oID2 = param[11]; oID3 = param[12];
            oErrMessage = param[13];
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null")
                return true;
            return false;
        }
        /// <summary>
        /// 获取工单信息doc
        /// </summary>
        /// <param name="iSN">序列号</param>
        /// <param name="oMoCode">返回:工单编码</param>
        /// <param name="oErrMessage">返回:返回错误信息</param>
        /// <returns></returns>
        [Description("获取工单信息")]
        public bool GetRcardMOInfo(string iSN, out string oMoCode, out string oErrMessage)
        {
            oMoCode = "";
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";
            // Same serial resolution as CheckRoutePassed: the newest makeserial row for the SN or
            // for any SN related to it through makesnrelation.
            sql.Clear();
            sql.Append("select max(ms_id) from makeserial  where ms_sncode in (select '" + EscapeSqlValue(iSN) + "' from dual union select sn from makesnrelation where ");
            sql.Append(" beforesn = '" + EscapeSqlValue(iSN) + "' and sn <> ' ' union select beforesn from makesnrelation where sn='" + EscapeSqlValue(iSN) + "' and beforesn<>' ')");
            DataTable dt = (DataTable)ExecuteSql(sql.ToString(), "select");
            // The aggregate always returns one row, so this never indexes an empty table; with no
            // match msid is empty and the lookup below returns an empty work order.
            string msid = dt.Rows[0][0].ToString();
            oMoCode = getFieldDataByCondition("MakeSerial", "ms_makecode", "ms_id='" + EscapeSqlValue(msid) + "'").ToString();
            // An empty work order means either no serial row or a serial row without ms_makecode;
            // both give the same message.
            if (oMoCode != "")
                return true;
            oErrMessage = "序列号:" + iSN + " 未归属工单";
            return false;
        }
        /// <summary>
        /// 获取已分配的IMEI，mac，BT，网标等信息
        /// </summary>
        /// <param name="iSN">序列号</param>
        /// <param name="oWIFI">返回:WIFI地址</param>
        /// <param name="oBT">返回:蓝牙地址</param>
        /// <param name="oCode1">返回:其他地址</param>
        /// <param name="oCode2">返回:其他地址</param>
        /// <param name="oCode3">返回:其他地址</param>
        /// <param name="oIMEI1">返回:IMEI1</param>
        /// <param name="oIMEI2">返回:IMEI2</param>
        /// <param name="oMEID">返回:MEID</param>
        /// <param name="oNetCode">返回:网标</param>
        /// <param name="oPSN">返回:PSN</param>
        /// <param name="oID1">返回:其他ID1</param>
        /// <param name="oID2">返回:其他ID2</param>
        /// <param name="oID3">返回:其他ID3</param>
        /// <param name="oID4">返回:其他ID4</param>
        /// <param name="oID5">返回:其他ID5</param>
        /// <param name="oErrMessage">返回:错误信息</param>
        /// <returns></returns>
        [Description("获取序列号关联信息")]
        public bool GetMobileAllInfo(string iSN, out string oWIFI, out string oBT, out string oCode1, out string oCode2, out string oCode3, out string oIMEI1, out string oIMEI2, out string oMEID, out string oNetCode, out string oPSN, out string oID1, out string oID2, out string oID3, out string oID4, out string oID5, out string oErrMessage)
        {
            oBT = ""; oMEID = ""; oWIFI = ""; oPSN = ""; oNetCode = ""; oIMEI1 = ""; oIMEI2 = ""; oCode1 = ""; oCode2 = ""; oCode3 = ""; oID1 = ""; oID2 = ""; oID3 = ""; oID4 = ""; oID5 = "";
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            // Unlike GetRcardMOInfo, only rows stored directly under this SN are considered;
            // related SNs from makesnrelation are not followed.
            string msid = getFieldDataByCondition("makeserial", "max(ms_id)", "ms_sncode='" + EscapeSqlValue(iSN) + "'").ToString();
            if (msid != "")
            {
                // getFieldsDataByCondition appends rownum=1, so at most one row comes back.
                DataTable dt = getFieldsDataByCondition("MakeSerial", new string[] { "ms_id", "ms_mac", "ms_bt", "ms_meid", "ms_netcode", "ms_psn", "ms_imei1", "ms_imei2", "ms_imei3", "ms_othcode1", "ms_othcode2", "ms_othcode3", "ms_othid1", "ms_othid2", "ms_othid3" }, "ms_id='" + EscapeSqlValue(msid) + "'");
                if (dt.Rows.Count > 0)
                {
                    // Values are copied with ToString, so database NULLs become empty strings.
                    oWIFI = dt.Rows[0]["ms_mac"].ToString();
                    oBT = dt.Rows[0]["ms_bt"].ToString();
                    oPSN = dt.Rows[0]["ms_psn"].ToString();
                    oNetCode = dt.Rows[0]["ms_netcode"].ToString();
                    oMEID = dt.Rows[0]["ms_meid"].ToString();
                    oIMEI1 = dt.Rows[0]["ms_imei1"].ToString();
                    oIMEI2 = dt.Rows[0]["ms_imei2"].ToString();
                    oCode1 = dt.Rows[0]["ms_othcode1"].ToString();
                    oCode2 = dt.Rows[0]["ms_othcode2"].ToString();
                    oCode3 = dt.Rows[0]["ms_othcode3"].ToString();
                    oID1 = dt.Rows[0]["ms_othid1"].ToString();
                    oID2 = dt.Rows[0]["ms_othid2"].ToString();
                    oID3 = dt.Rows[0]["ms_othid3"].ToString();
                    oErrMessage = "";
                    return true;
                }
                oErrMessage = "序列号" + iSN + "不存在";
                return false;
            }
            oErrMessage = "序列号" + iSN + "不存在";
            return false;
        }
        /// <summary>
        /// 插入制造过程表
        /// </summary>
        /// <param name="iSnCode">序列号</param>
        /// <param name="iMakeCode">工单</param>
        /// <param name="iSourceCode">岗位资源</param>
        /// <param name="iMPKind">分类标识</param>
        /// <param name="result">结果</param>
        /// <param name="iUserCode">操作员</param>
        private void InsertMakeProcess(string iSnCode, string iMakeCode, string iSourceCode, string iMPKind, string result, string iUserCode)
        {
            string stepcode = "", stepnane = "", linecode = "";
            // When the source is unknown, the ref values keep their empty starting values.
            GetStepCodeAndNameAndLineBySource(iSourceCode, ref stepcode, ref stepnane, ref linecode);
            sql.Length = 0;
            sql.Append("insert into MakeProcess(mp_id,mp_makecode,mp_maid, mp_mscode,mp_sncode,mp_stepcode,mp_stepname,");
            sql.Append("mp_craftcode,mp_craftname,mp_kind,mp_result,mp_indate,mp_inman,mp_wccode,mp_linecode,mp_sourcecode,mp_snstatus,mp_sncheckno,mp_snoutboxcode)");
            sql.Append("select MakeProcess_seq.nextval, ma_code,ma_id,ms_code,ms_sncode,'" + EscapeSqlValue(stepcode) + "','" + EscapeSqlValue(stepnane) + "',");
            sql.Append("ma_craftcode,ma_craftname,'" + EscapeSqlValue(iMPKind) + "','" + EscapeSqlValue(result) + "',sysdate,'" + EscapeSqlValue(iUserCode) + "',ma_wccode,'" + EscapeSqlValue(linecode) + "','" + EscapeSqlValue(iSourceCode) + "',");
            // Joining step on the serial's current step and then filtering st_code by the
            // resource's step means a row is inserted only when the serial currently sits at the
            // resource's step and belongs to iMakeCode; otherwise the statement succeeds and
            // inserts nothing.
            sql.Append("ms_status,ms_checkno,ms_outboxcode from make left join makeserial on ms_makecode=ma_code left join step on st_code=ms_stepcode ");
            sql.Append("where ms_sncode='" + EscapeSqlValue(iSnCode) + "' and ma_code='" + EscapeSqlValue(iMakeCode) + "' and st_code='" + EscapeSqlValue(stepcode) + "'");
            ExecuteSql(sql.ToString(), "insert");
        }
        /// <summary>
        /// 保存 BT和MAC
        /// </summary>
        /// <param name="iSN">序列号</param>
        /// <param name="iWIFI">WIFI地址</param>
        /// <param name="iBT">蓝牙地址</param>
        /// <param name="iCode1">其他地址</param>
        /// <param name="iCode2">其他地址</param>
        /// <param name="iCode3">其他地址</param>
        /// <param name="oErrMessage">返回:错误信息</param>
        /// <returns></returns>
        [Description("保存Mac地址和BT地址")]
        public bool SetAddressInfo(string iSN, string iWIFI, string iBT, string iCode1, string iCode2, string iCode3, out string oErrMessage)
        {
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";
            // Seven positional slots; only the last is read back, as the procedure's error
            // message.
            string[] param = new string[] { iSN, iWIFI, iBT, iCode1, iCode2, iCode3, oErrMessage };
            string[] pramName = new string[] { "v_i_sncode", "v_i_mac", "v_i_bt", "v_i_code1", "v_i_code2", "v_i_code3", "v_o_errmsg" };
            CallProcedure("CS_SETADDRESSINFO", pramName, ref param);
            oErrMessage = param[6];
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null")
                return true;
            return false;
        }
        /// <summary>
        /// 执行过站
        /// </summary>
        /// <param name="iMakeCode">工单</param>
        /// <param name="iSourceCode">岗位资源</param>
        /// <param name="iSN">序列号</param>
        /// <param name="iMPKind">分类标识</param>
        /// <param name="iResult">结果OK/NG标识</param>
        /// <param name="iUserCode">操作员</param>
        /// <param name="iErrCode">不良原因集，2级编码逗号隔开</param>
        /// <param name="oErrMessage">返回:错误信息</param>
        [Description("执行过站")]
        public bool SetStepFinish(string iMakeCode, string iSourceCode, string iSN, string iMPKind, string iResult, string iUserCode, string iErrCode, out string oErrMessage)
        {
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";
            // Read before any update, so the OK branch below compares against the step the serial
            // was at when the call began.
            string serialstepcode = getFieldDataByCondition("Makeserial", "ms_stepcode", "ms_sncode='" + EscapeSqlValue(iSN) + "' and ms_makecode='" + EscapeSqlValue(iMakeCode) + "'").ToString();
            string stepcode = GetStepCodeBySource(iSourceCode);
            // Bad group of the resource's step, stored with each NG record; empty when the step
            // has none.
            string bgroup = getFieldDataByCondition("step", "st_badgroupcode", "st_code='" + EscapeSqlValue(stepcode) + "'").ToString();
            // Only the exact strings OK and NG are accepted; case matters, and anything else
            // returns before any step result is written.
            switch (iResult)
            {
                case "OK":
                    break;
                case "NG":
                    if (iErrCode == "")
                    {
                        oErrMessage = "测试结果为NG时必须传递不良代码";
                        return false;
                    }
                    // One insert per comma-separated code; for example, E1,E2 gives two makebad
                    // rows that differ only in mb_badcode.
                    string[] errCodes = iErrCode.Split(',');
                    sql.Length = 0;
                    sql.Append("insert into makebad(mb_id,mb_makecode,mb_mscode,mb_sncode,mb_inman,mb_indate,mb_stepcode");
                    sql.Append(",mb_sourcecode,mb_badcode,mb_badtable,mb_bgcode,mb_soncode,mb_status) select makebad_seq.nextval");
                    sql.Append(",ma_code,ms_code,ms_sncode,'" + EscapeSqlValue(iUserCode) + "',sysdate,'" + EscapeSqlValue(stepcode) + "','" + EscapeSqlValue(iSourceCode) + "',");
                    // The statement is split around the bad code: sqlHead ends just before
                    // mb_badcode, and sqlTail supplies an empty mb_badtable, the bad group, the
                    // son code from stepProduct for the serial's next step, and status 0.
                    string sqlHead = sql.ToString();
                    sql.Length = 0;
                    sql.Append(",'',");
                    sql.Append("'" + EscapeSqlValue(bgroup) + "',sp_soncode,'0' from make left join makeSerial on ms_makecode=ma_code left join stepProduct on ");
                    sql.Append("sp_mothercode=ma_prodcode and sp_stepcode=ms_nextstepcode where ms_sncode='" + EscapeSqlValue(iSN) + "' and ms_makecode='" + EscapeSqlValue(iMakeCode) + "'");
                    string sqlTail = sql.ToString();
                    sqls.Clear();
                    for (int i = 0; i < errCodes.Length; i++)
                    {
                        sqls.Add(sqlHead + "'" + EscapeSqlValue(errCodes[i]) + "'" + sqlTail);
                    }
                    // All codes are written in one transaction on a separate connection, so either
                    // every row is stored or, on an OracleException, none are; the status update
                    // that follows runs on the shared connection outside that transaction.
                    ExecuteSQLTran(sqls.ToArray());
                    oErrMessage = "测试NG，请重新测试或者判定为不良";
                    // Status 3 marks the serial as failed; CheckRoutePassed and GoMo use it to let
                    // the serial back in at the same step.
                    ExecuteSql("update makeserial set ms_status='3' where ms_sncode='" + EscapeSqlValue(iSN) + "' and ms_makecode='" + EscapeSqlValue(iMakeCode) + "'", "update");
                    break;
                default:
                    oErrMessage = "测试结果必须为NG或者OK";
                    return false;
            }
            // Handles a serial that returns OK at its current step after an earlier NG. Its status
            // goes back to 1, its next step becomes the one craftdetail lists after this step for
            // the serial's craft and product, and its makebad rows are set to -1. A serial not in
            // status 3 skips this.
            if (serialstepcode == stepcode && iResult == "OK")
            {
                DataTable dt = getFieldsDataByCondition("makeserial", new string[] { "ms_status", "ms_craftcode", "ms_prodcode" }, "ms_sncode='" + EscapeSqlValue(iSN) + "' and ms_makecode='" + EscapeSqlValue(iMakeCode) + "'");
                if (dt.Rows.Count > 0)
                {
                    string status = dt.Rows[0]["ms_status"].ToString();
                    string craftcode = dt.Rows[0]["ms_craftcode"].ToString();
                    string prodcode = dt.Rows[0]["ms_prodcode"].ToString();
                    if (status == "3")
                    {
                        string nextcode = getFieldDataByCondition("craft left join craftdetail on cr_id=cd_crid ", "cd_nextstepcode", "cr_code='" + EscapeSqlValue(craftcode) + "' and cr_prodcode='" + EscapeSqlValue(prodcode) + "' and cd_stepcode='" + EscapeSqlValue(stepcode) + "'").ToString();
                        UpdateByCondition("makeserial", "ms_status=1,ms_nextstepcode='" + EscapeSqlValue(nextcode) + "'", "ms_sncode='" + EscapeSqlValue(iSN) + "' and ms_makecode='" + EscapeSqlValue(iMakeCode) + "'");
                        UpdateByCondition("makebad", "mb_status=-1", "mb_sncode='" + EscapeSqlValue(iSN) + "' and mb_makecode='" + EscapeSqlValue(iMakeCode) + "'");
                    }
                }
            }
            // CS_SetFinish assigns oErrMessage afresh, so for both OK and NG the final result and
            // message come from CS_SETSTEPRESULT.
            return CS_SetFinish(iMakeCode, iSourceCode, iSN, iUserCode, iResult, out oErrMessage);
        }
        /// <summary>
        /// 转号过站
        /// </summary>
        /// <param name="iTSN">测试用的序列号(传GETTEST)</param>
        /// <param name="iSN">正式过站序列号</param>
        /// <param name="iSourceCode">岗位资源</param>
        /// <param name="iOperater">操作员</param>
        /// <param name="iResult">结果:OK/NG</param>
        /// <param name="iErrCode">二级错误代码集，通过逗号隔开</param>
        /// <param name="flag">操作标志</param>
        /// <param name="oErrorMessage">返回:错误信息</param>
        /// <returns></returns>
        [Description("转号过站")]
        public bool SetMobileData(string iTSN, string iSN, string iSourceCode, string iOperater, string iResult, string iErrCode, string flag, out string oErrorMessage)
        {
            oErrorMessage = "";
            if (iTSN == "")
            {
                oErrorMessage = "TSN不能为空";
                return false;
            }
            if (iSN == "")
            {
                oErrorMessage = "SN不能为空";
                return false;
            }
            // Both TSN and SN are required; resource, operator, result and error codes go to
            // CS_DLLSNCHANGE unchecked, and only its error message (index 6) is read back.
            string[] param = new string[] { iTSN, iSN, iSourceCode, iOperater, iResult, iErrCode, oErrorMessage };
            string[] pramName = new string[] { "v_i_tsn", "v_i_sncode", "v_i_sourcecode", "v_i_usercode", "v_i_result", "v_i_errcode", "v_o_errmsg" };
            CallProcedure("CS_DLLSNCHANGE", pramName, ref param);
            oErrorMessage = param[6];
            if (oErrorMessage == "" || oErrorMessage == null || oErrorMessage == "null")
                return true;
            return false;
        }
        /// <summary>
        /// 制定过站
        /// </summary>
        /// <param name="iMakeCode">工单</param>
        /// <param name="iSourceCode">来源</param>
        /// <param name="iSN">SN</param>
        /// <param name="iUserCode">用户</param>
        /// <param name="iResult">结果</param>
        /// <param name="oErrMessage">出错信息</param>
        /// <returns></returns>
        private bool CS_SetFinish(string iMakeCode, string iSourceCode, string iSN, string iUserCode, string iResult, out string oErrMessage)
        {
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";
            // Index 5 carries v_o_errmsg back, and the outcome rests on that message alone.
            string[] param = new string[] { iMakeCode, iSourceCode, iSN, iUserCode, iResult, oErrMessage };
            string[] pramName = new string[] { "v_i_macode", "v_i_sourcecode", "v_i_sncode", "v_i_usercode", "v_i_result", "v_o_errmsg" };
            CallProcedure("CS_SETSTEPRESULT", pramName, ref param);
            oErrMessage = param[5];
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null")
                return true;
            return false;
        }
        /// <summary>
        /// 用于保存测试明细
        /// </summary>
        /// <param name="iSN">序列号</param>
        /// <param name="iTestResult">结果</param>
        /// <param name="iResCode">资源编码 目前没什么用</param>
        /// <param name="iTestDetail">明细</param>
        /// <param name="oErrMessage">返回异常提示</param>
        /// <returns>解释见错误代码</returns>
        [Description("上传测试结果")]
        public bool SetTestDetail(string iSN, string iTestResult, string iResCode, string[] iTestDetail, out string oErrMessage)
        {
            if (iSN == "" || iSN == null)
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";
            string iMakeCode;
            // An SN that belongs to no work order stores nothing and returns false.
            if (!GetRcardMOInfo(iSN, out iMakeCode, out oErrMessage))
                return false;
            sql.Clear();
            // All inserts are wrapped in one anonymous PL/SQL block, so the batch is sent in a
            // single round trip; ExecuteSql's insert branch runs it with ExecuteNonQuery.
            sql.Append("begin ");
            for (int i = 0; i < iTestDetail.Length; i++)
            {
                sql.Append("Insert into STEPTESTDETAIL (STD_ID,STD_CLASS,STD_SN,STD_MAKECODE,STD_ACTUALVALUE,STD_TESTRESULT,STD_INDATE,STD_RESCODE)");
                // STD_CLASS numbers each value by its position; for example, three details become
                // ITEM0, ITEM1 and ITEM2, and every row shares the same result, work order and
                // resource code.
                sql.Append("values(STEPTESTDETAIL_SEQ.nextval,'ITEM" + i + "','" + EscapeSqlValue(iSN) + "','" + EscapeSqlValue(iMakeCode) + "','" + EscapeSqlValue(iTestDetail[i]) + "','" + EscapeSqlValue(iTestResult) + "',sysdate,'" + EscapeSqlValue(iResCode) + "');");
            }
            sql.Append("end;");
            ExecuteSql(sql.ToString(), "insert");
            // Returns true once the block has run; a database error surfaces as an exception, not
            // as false.
            return true;
        }
        /// <summary>
        /// 保存IMEI信息
        /// </summary>
        /// <param name="iSN">序列号</param>
        /// <param name="iIMEI1">IMEI1</param>
        /// <param name="iIMEI2">IMEI2</param>
        /// <param name="iIMEI3">IMEI3</param>
        /// <param name="oErrMessage">返回错误信息</param>
        /// <returns></returns>
        [Description("保存IMEI信息")]
        public bool SetIMEIInfo(string iSN, string iIMEI1, string iIMEI2, string iIMEI3, out string oErrMessage)
        {
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";
            // Shares CS_SETKEYINFO with SetKeyInfo: this method fills the three IMEI slots and
            // leaves MEID, net code, PSN and the IDs empty.
            string[] param = new string[] { iSN, iIMEI1, iIMEI2, iIMEI3, "", "", "", "", "", "", oErrMessage };
            string[] pramName = new string[] { "v_i_sncode", "v_i_imei1", "v_i_imei2", "v_i_imei3", "v_i_meid", "v_i_netcode", "v_i_psn", "v_i_id1", "v_i_id2", "v_i_id3", "v_o_errmsg" };
            CallProcedure("CS_SETKEYINFO", pramName, ref param);
            oErrMessage = param[10];
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null")
                return true;
            return false;
        }
        /// <summary>
        /// 保存Key信息
        /// </summary>
        /// <param name="iSnCode">序列号</param>
        /// <param name="iKey1">Key1信息</param>
        /// <param name="iKey2">Key2信息</param>
        /// <param name="iKey3">Key3信息</param>
        /// <param name="oErrMessage">出参：返回错误信息</param>
        /// <returns></returns>
        [Description("保存Key信息")]
        public bool SetKeyInfo(string iSnCode, string iKey1, string iKey2, string iKey3, out string oErrMessage)
        {
            if (iSnCode == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";
            // The three keys go into the v_i_id1 to v_i_id3 slots of CS_SETKEYINFO, while the
            // IMEI, MEID, net code and PSN slots stay empty.
            string[] param = new string[] { iSnCode, "", "", "", "", "", "", iKey1, iKey2, iKey3, oErrMessage };
            string[] pramName = new string[] { "v_i_sncode", "v_i_imei1", "v_i_imei2", "v_i_imei3", "v_i_meid", "v_i_netcode", "v_i_psn", "v_i_id1", "v_i_id2", "v_i_id3", "v_o_errmsg" };
            CallProcedure("CS_SETKEYINFO", pramName, ref param);
            oErrMessage = param[10];
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null")
                return true;
            return false;
        }
        /// <summary>
        /// 调用过站方法
        /// </summary>
        /// <param name="iSN">序列号</param>
        /// <param name="iResCode">工作站代码</param>
        /// <param name="iOperator">操作员</param>
        /// <param name="iResult">站测试结果 OK/NG</param>
        /// <returns></returns>
        [Description("调用过站方法")]
        public bool SetPcbaData(string iSN, string iResCode, string iOperator, string iResult, string iErrCode, out string oErrMessage)
        {
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";
            string iMakeCode = "";
            // The lookup's result is not checked; with no work order, iMakeCode stays empty and
            // SetStepFinish runs its queries with an empty work order.
            GetRcardMOInfo(iSN, out iMakeCode, out oErrMessage);
            // iMPKind is passed empty, and iOperator becomes SetStepFinish's user code.
            return SetStepFinish(iMakeCode, iResCode, iSN, "", iResult, iOperator, iErrCode, out oErrMessage);
        }
        /// <summary>
        /// 序列号归属工单
        /// </summary>
        /// <param name="iMO">工单</param>
        /// <param name="iSN">序列号</param>
        /// <param name="iResCode">岗位资源</param>
        /// <param name="oErrMessage">返回：错误信息</param>
        /// <returns></returns>
        [Description("序列号归属工单")]
        public bool GoMo(string iMO, string iSN, string iResCode, out string oErrMessage)
        {
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";
            // Unlike CheckRoutePassed, the work order is passed to CS_CHECKSTEPSNANDMACODE, and
            // the serial id it returns is not used.
            string[] param = new string[] { iMO, iResCode, iSN, "", "", "", oErrMessage };
            string[] pramName = new string[] { "v_i_macode", "v_i_sourcecode", "v_i_sncode", "v_i_usercode", "v_o_macode", "v_o_msid", "v_o_errmsg" };
            CallProcedure("CS_CHECKSTEPSNANDMACODE", pramName, ref param);
            oErrMessage = param[6];
            // The serial state comes from the newest makeserial row stored directly under this SN.
            DataTable dtMake = (DataTable)ExecuteSql("select ms_status,ms_stepcode,ms_nextstepcode from makeserial where ms_id=(select max(ms_id) from makeserial where ms_sncode='" + EscapeSqlValue(iSN) + "')", "select");
            string status = "", stepcode = "", nextstepcode = "";
            if (dtMake.Rows.Count > 0)
            {
                status = dtMake.Rows[0]["ms_status"].ToString();
                stepcode = dtMake.Rows[0]["ms_stepcode"].ToString(); nextstepcode = dtMake.Rows[0]["ms_nextstepcode"].ToString();
            }
            string sourcestepcode = GetStepCodeBySource(iResCode);
            // Same acceptance rule as CheckRoutePassed without its next-step check: no procedure
            // error, or status 3 at the resource's own step, which also clears the message.
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null" || status == "3" && sourcestepcode == stepcode)
            {
                if (status == "3") oErrMessage = "";
                return true;
            }
            return false;
        }
        #endregion 接口方法
        #region 工具方法

        /// <summary>
        /// 通过资源获取工序编号，工序名称，产线编号
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="StepCode">工序编号</param>
        /// <param name="StepName">出参：工序名称</param>
        /// <param name="LineCode">出参：产线编号</param>
        private void GetStepCodeAndNameAndLineBySource(string Source, ref string StepCode, ref string StepName, ref string LineCode)
        {
            // Reads all three columns from the first matching resource; with no match, the ref
            // arguments keep the values the caller passed in.
            DataTable dt = getFieldsDataByCondition("source", new string[] { "sc_stepcode", "sc_stepname", "sc_linecode" }, "sc_code='" + EscapeSqlValue(Source) + "'");
            if (dt.Rows.Count > 0)
            {
                StepCode = dt.Rows[0]["sc_stepcode"].ToString();
                StepName = dt.Rows[0]["sc_stepname"].ToString();
                LineCode = dt.Rows[0]["sc_linecode"].ToString();
            }
        }
        /// <summary>
        /// 通过资源获取工序编号，工序名称
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="StepCode">工序编号</param>
        /// <param name="StepName">出参：工序名称</param>
        private void GetStepCodeAndNameBySource(string Source, ref string StepCode, ref string StepName)
        {
            // sc_linecode is fetched, but only the step code and name are copied out.
            DataTable dt = getFieldsDataByCondition("source", new string[] { "sc_stepcode", "sc_stepname", "sc_linecode" }, "sc_code='" + EscapeSqlValue(Source) + "'");
            if (dt.Rows.Count > 0)
            {
                StepCode = dt.Rows[0]["sc_stepcode"].ToString();
                StepName = dt.Rows[0]["sc_stepname"].ToString();
            }
        }
        private string GetStepCodeBySource(string Source)
        {
            // An unknown resource yields an empty string, which callers compare against serial
            // step codes.
            return getFieldDataByCondition("source", "sc_stepcode", "sc_code='" + EscapeSqlValue(Source) + "'").ToString();
        }
        /// <summary>
        /// 将字符串中的单引号转义，用于拼接到SQL字符串常量中
        /// </summary>
        private string EscapeSqlValue(string value)
        {
            // Doubling single quotes keeps a value inside its quoted literal, e.g. a'b becomes
            // a''b; null stays null, and concatenating null into a string adds nothing.
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// 执行SQL语句，返回一个字段可变类型的值
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Field">字段名</param>
        /// <param name="Condition">查询条件</param>
        /// <returns>字段</returns>
        private object getFieldDataByCondition(string TableName, string Field, string Condition)
        {
            DataTable dt = new DataTable();
            // Field, table and condition are joined verbatim, so values inside Condition must
            // already be escaped by the caller.
            string sql = "select " + Field + " from " + TableName + " where " + Condition;
            command = new OracleCommand(sql, connection);
            Reconnect(command);
            OracleDataAdapter da = new OracleDataAdapter();
            da.SelectCommand = command;
            try
            {
                // On any failure the connection is replaced and the query is rebuilt and run once
                // more; a second failure propagates.
                da.Fill(dt);
            }
            catch (Exception)
            {
                connection.Close();
                connection = new OracleConnection(ConnectionStrings);
                connection.Open();
                command = new OracleCommand(sql, connection);
                da = new OracleDataAdapter();
                da.SelectCommand = command;
                da.Fill(dt);
            }
            da.Dispose();
            command.Dispose();
            // Returns the first column of the first row, which is DBNull for a database NULL (its
            // ToString is empty), or the empty string when there are no rows, so callers using
            // ToString see empty either way.
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0];
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 查询数据
        /// </summary>
        private DataTable getFieldsDataByCondition(string TableName, string[] Fields, string Condition)
        {
            DataTable dt = new DataTable();
            string sql = "select ";
            sql += AddField(Fields);
            // rownum=1 limits the result to one row; Condition must be non-empty because it is
            // followed by and.
            sql = sql + " from " + TableName + " where " + Condition + " and rownum=1";
            command = new OracleCommand(sql, connection);
            Reconnect(command);
            OracleDataAdapter da = new OracleDataAdapter(command);
            try
            {
                da.Fill(dt);
            }
            catch (Exception)
            {
                connection.Close();
                connection = new OracleConnection(ConnectionStrings);
                connection.Open();
                command = new OracleCommand(sql, connection);
                da = new OracleDataAdapter();
                da.SelectCommand = command;
                da.Fill(dt);
            }
            da.Dispose();
            command.Dispose();
            return dt;
        }
        /// <summary>
        /// 查询数据
        /// </summary>
        private DataTable getFieldsDatasByCondition(string TableName, string[] Fields, string Condition)
        {
            DataTable dt = new DataTable();
            string sql = "select ";
            sql += AddField(Fields);
            // Returns every matching row, with the same single retry as the other query helpers.
            sql = sql + " from " + TableName + " where " + Condition;
            command = new OracleCommand(sql, connection);
            Reconnect(command);
            OracleDataAdapter da = new OracleDataAdapter(command);
            try
            {
                da.Fill(dt);
            }
            catch (Exception)
            {
                connection.Close();
                connection = new OracleConnection(ConnectionStrings);
                connection.Open();
                command = new OracleCommand(sql, connection);
                da = new OracleDataAdapter();
                da.SelectCommand = command;
                da.Fill(dt);
            }
            da.Dispose();
            command.Dispose();
            return dt;
        }
        /// <summary>
        /// 查询多条数据，不加条件
        /// </summary>
        private DataTable getFieldsDatas(string TableName, string Fields)
        {
            DataTable dt = new DataTable();
            string sql = "select ";
            sql += Fields;
            // No where clause: every row of the table is returned.
            sql = sql + " from " + TableName;
            command = new OracleCommand(sql, connection);
            Reconnect(command);
            OracleDataAdapter da = new OracleDataAdapter(command);
            da.SelectCommand = command;
            try
            {
                da.Fill(dt);
            }
            catch (Exception)
            {
                connection.Close();
                connection = new OracleConnection(ConnectionStrings);
                connection.Open();
                command = new OracleCommand(sql, connection);
                da = new OracleDataAdapter();
                da.SelectCommand = command;
                da.Fill(dt);
            }
            da.Dispose();
            command.Dispose();
            return dt;
        }

        /// <summary>
        /// 查询是否存在
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="Condition"></param>
        /// <returns></returns>
        private bool CheckExist(string TableName, string Condition)
        {
            // count(1) always returns exactly one row, so Rows[0] always exists; this helper has
            // no retry, so a failure propagates at once.
            string sql = "select count(1) from " + TableName + " where " + Condition;
            command = new OracleCommand(sql, connection);
            Reconnect(command);
            OracleDataAdapter da = new OracleDataAdapter(command);
            DataTable dt = new DataTable();
            da.Fill(dt);
            da.Dispose();
            command.Dispose();

            return int.Parse(dt.Rows[0][0].ToString()) > 0;
        }
        /// <summary>
        /// 执行SQL语句
        /// 参考:update table_x  set x=x where x=x
        /// </summary>
        /// <param name="SQL">SQL语句</param>
        /// <returns></returns>
        private object ExecuteSql(string SQL, string Type, params object[] values)
        {
            object result = null;
            command = new OracleCommand(SQL, connection);
            Reconnect(command);
            // Placeholders are found by splitting on ':' and bound to values by position, so
            // values must hold at least one item per colon in the text, including any colon inside
            // a literal.
            if (values.Length != 0)
            {
                //设置参数
                string[] sql_detail = SQL.Split(':');
                //将参数拼凑起来。因为是以':'分隔的，所以第一条不用管
                StringBuilder[] paramNames = new StringBuilder[sql_detail.Length - 1];
                for (int i = 0; i < sql_detail.Length - 1; i++)
                {
                    // A name runs until the first space, comma or closing parenthesis; for
                    // example, the segment UserName and em_password = gives UserName, and PassWord
                    // at the end of the text gives PassWord.
                    char[] c = sql_detail[i + 1].ToCharArray();
                    paramNames[i] = new StringBuilder();
                    for (int j = 0; j < c.Length; j++)
                    {
                        if (c[j] != ' ' && c[j] != ',' && c[j] != ')')
                        {
                            paramNames[i].Append(c[j]);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                for (int i = 0; i < paramNames.Length; i++)
                {
                    command.Parameters.Add(new OracleParameter(paramNames[i].ToString(), values[i]));
                }
            }
            // Type is compared case-insensitively; select returns a filled DataTable, delete,
            // update and insert return the affected row count, and any other value runs nothing
            // and returns null.
            switch (Type.ToUpper())
            {
                case "SELECT":
                    OracleDataAdapter da = new OracleDataAdapter(command);
                    result = new DataTable();
                    try
                    {
                        da.Fill((DataTable)result);
                    }
                    catch (Exception)
                    {
                        // The retry runs the same command, with its bound parameters, on a fresh
                        // connection.
                        connection.Close();
                        connection = new OracleConnection(ConnectionStrings);
                        connection.Open();
                        command.Connection = connection;
                        da = new OracleDataAdapter();
                        da.SelectCommand = command;
                        da.Fill((DataTable)result);
                    }
                    break;
                case "DELETE":
                    try
                    {
                        result = command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        connection.Close();
                        connection = new OracleConnection(ConnectionStrings);
                        connection.Open();
                        command.Connection = connection;
                        result = command.ExecuteNonQuery();
                    }
                    break;
                case "UPDATE":
                    try
                    {
                        result = command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        connection.Close();
                        connection = new OracleConnection(ConnectionStrings);
                        connection.Open();
                        command.Connection = connection;
                        result = command.ExecuteNonQuery();
                    }
                    break;
                case "INSERT":
                    try
                    {
                        result = command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        connection.Close();
                        connection = new OracleConnection(ConnectionStrings);
                        connection.Open();
                        command.Connection = connection;
                        result = command.ExecuteNonQuery();
                    }
                    break;
            }
            // The command is disposed, but the shared connection stays open for the next call.
            command.Dispose();

            return result;
        }
        /// <summary>
        /// 执行SQL语句集，支持事务
        /// </summary>
        /// <param name="SQL">sql语句集，直接用数组表示，示例：string[] SQL=new string[]{sql1,sql3,sql4..}</param>
        private void ExecuteSQLTran(params string[] SQL)
        {
            // The transaction uses a connection of its own, separate from the shared one, and closes
            // it at the end. Its statements therefore commit or roll back independently of
            // everything else this class runs.
            command = new OracleCommand();
            command.Connection = new OracleConnection(ConnectionStrings);
            command.Connection.Open();
            // The new connection is already open here, so Reconnect changes nothing.
            Reconnect(command);


            // ReadCommitted lets each statement see rows that other sessions committed before it
            // ran.
            OracleTransaction tx = command.Connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
            command.Transaction = tx;
            try
            {
                foreach (string str in SQL)
                {
                    // Null or empty entries are skipped, so an array with gaps still commits the
                    // rest.
                    if (!string.IsNullOrEmpty(str))
                    {
                        command.CommandText = str;
                        command.ExecuteNonQuery();
                    }
                }
                tx.Commit();
            }
            catch (OracleException e)
            {
                // Only OracleException rolls back, and it is rethrown with the message alone. Any
                // other exception leaves the transaction uncommitted until the connection is
                // closed below.
                tx.Rollback();
                throw new Exception(e.Message);
            }
            finally
            {
                command.Connection.Close();
            }
            // Only reached when no exception escaped; the finally block closes the connection in
            // every case.
            command.Dispose();
        }
        /// <summary>
        /// 更新数据
        /// 参考：update table_x  set x=x where x=x
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="update"></param>
        /// <param name="condition"></param>
        private string UpdateByCondition(string TableName, string update, string condition)
        {
            // Values inside update and condition must already be escaped by the caller; the method
            // returns the exact SQL text that ran.
            string sql = "update " + TableName + " set " + update + " where " + condition;
            command = new OracleCommand(sql, connection);
            Reconnect(command);
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                connection.Close();
                connection = new OracleConnection(ConnectionStrings);
                connection.Open();
                command.Connection = connection;
                command.ExecuteNonQuery();
            }
            command.Dispose();
            return sql;
        }

        /// <summary>
        /// 存储过程
        /// </summary>
        /// <param name="ProcedureName">存储过程名称</param>
        /// <param name="param">参数</param>
        private void CallProcedure(string ProcedureName, string[] ParamName, ref string[] param)
        {
            command = new OracleCommand(ProcedureName);
            command.Connection = connection;
            Reconnect(command);
            command.CommandText = ProcedureName;
            command.CommandType = CommandType.StoredProcedure;
            // Every entry is bound as an InputOutput Varchar2 of size 200 in array order; ODP.NET
            // binds by position by default, so the array order, not ParamName, must match the
            // procedure's signature, and ParamName must be at least as long as param.
            for (int i = 0; i < param.Length; i++)
            {
                command.Parameters.Add(new OracleParameter(ParamName[i], OracleDbType.Varchar2, 200, param[i], ParameterDirection.InputOutput));
            }
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                // After a failure the old connection is closed and the command is retried once on a
                // fresh one, which the later calls share. A second failure escapes to the COM caller.
                connection.Close();
                connection = new OracleConnection(ConnectionStrings);
                connection.Open();
                command.Connection = connection;

                command.ExecuteNonQuery();
            }
            // Values are copied back in the same order and converted with ToString, so outputs
            // replace the caller's starting strings and callers compare text only.
            for (int i = 0; i < command.Parameters.Count; i++)
                param[i] = command.Parameters[i].Value.ToString();
            command.Dispose();
        }

        /// <summary>
        /// 将字段集拼接成指定字母+以逗号隔开的字符串
        /// </summary>
        /// <param name="Fields">字段集</param>
        /// <returns>将每一个字段格式化并返回</returns>
        private string AddField(string[] Fields)
        {
            // The leading space separates the list from select, and the trailing comma is cut off;
            // for example, [a, b] gives ' a,b', and an empty array gives an empty string.
            string result = " ";
            foreach (string field in Fields)
            {
                result = result + field + ",";
            }
            return result.Substring(0, result.Length - 1);
        }

        /// <summary>
        /// 获取字段名称，值
        /// </summary>
        private string[] GetField(string field)
        {
            // Keeps the trimmed text after the last 'as' in each comma-separated item; for
            // example, 'ms_id as id, ms_sncode as sn' gives id and sn.
            string[] fields = field.Split(',');
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = fields[i].Substring(fields[i].LastIndexOf("as") + 2, fields[i].Length - fields[i].LastIndexOf("as") - 2).Trim();
            }
            return fields;
        }
        /// <summary>
        /// 没有连接的状态下连接
        /// </summary>
        /// <param name="cmd"></param>
        private void Reconnect(OracleCommand cmd)
        {
            // Only a Closed connection is opened; an open one is left as it is.
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }
        }
        /// <summary>
        /// 获取SN信息
        /// </summary>
        /// <param name="iSN">序列号</param>
        /// <param name="oMakeCode">工单</param>
        /// <param name="oSaleCode">销售订单</param>
        /// <param name="oProdType">产品型号</param>
        /// <param name="oSoftVersion1">软件版本1</param>
        /// <param name="oSoftVersion2">软件版本2</param>
        /// <param name="oSoftVersion3">软件版本3</param>
        /// <param name="oMaterialCode1">物料型号1</param>
        /// <param name="oMaterialCode2">物料型号2</param>
        /// <param name="oMaterialCode3">物料型号3</param>
        /// <param name="oMaterialCode4">物料型号4</param>
        /// <param name="oMaterialCode5">物料型号5</param>
        /// <param name="oMAC">WIFI地址</param>
        /// <param name="oBT">蓝牙地址</param>
        /// <param name="oIMEI1">IMEI1</param>
        /// <param name="oIMEI2">IMEI2</param>
        /// <param name="oIMEI3">IMEI3</param>
        /// <param name="oMEID">MEID</param>
        /// <param name="oNetCode">网标</param>
        /// <param name="oPSN">PSN</param>
        /// <param name="oID1">ID1</param>
        /// <param name="oID2">ID2</param>
        /// <param name="oID3">ID3</param>
        /// <param name="oItem1">item1</param>
        /// <param name="oItem2">item2</param>
        /// <param name="oItem3">item3</param>
        /// <param name="oItem4">item4</param>
        /// <param name="oErrMessage">错误信息</param>
        /// <returns></returns>
        [Description("获取SN信息")]
        public bool GetSNAllInfo(string iSN, out string oMakeCode, out string oSaleCode, out string oProdType, out string oSoftVersion1, out string oSoftVersion2, out string oSoftVersion3, out string oMaterialCode1, out string oMaterialCode2, out string oMaterialCode3, out string oMaterialCode4, out string oMaterialCode5, out string oMAC, out string oBT, out string oIMEI1, out string oIMEI2, out string oIMEI3, out string oMEID, out string oNetCode, out string oPSN, out string oID1, out string oID2, out string oID3, out string oItem1, out string oItem2, out string oItem3, out string oItem4, out string oErrMessage)
        {
            // 给所有出参初始化
            oMakeCode = ""; oSaleCode = ""; oProdType = ""; oSoftVersion1 = ""; oSoftVersion2 = ""; oSoftVersion3 = "";
            oMaterialCode1 = ""; oMaterialCode2 = ""; oMaterialCode3 = ""; oMaterialCode4 = ""; oMaterialCode5 = "";
            oMAC = ""; oBT = ""; oIMEI1 = ""; oIMEI2 = ""; oIMEI3 = ""; oMEID = ""; oNetCode = ""; oPSN = "";
            oID1 = ""; oID2 = ""; oID3 = ""; oItem1 = ""; oItem2 = ""; oItem3 = ""; oItem4 = "";
            oErrMessage = "";
            // Checked after the out values are set, so the empty-SN return hands back all fields
            // empty.
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";
            // The array follows the procedure's positional order, where the error message (index
            // 25) comes before material codes 4 and 5 (indexes 26 and 27); the copy-back below
            // reads those indexes accordingly.
            string[] param = new string[] { iSN, oMakeCode, oSaleCode, oProdType, oSoftVersion1, oSoftVersion2, oSoftVersion3, oMaterialCode1, oMaterialCode2, oMaterialCode3,
                        oMAC, oBT, oIMEI1, oIMEI2, oIMEI3, oMEID, oNetCode, oPSN, oID1, oID2, oID3, oItem1, oItem2, oItem3, oItem4, oErrMessage, oMaterialCode4, oMaterialCode5 };
            string[] pramName = new string[] { "v_i_sncode", "v_o_makecode", "v_o_salecode", "v_o_prodtype", "v_o_softverision1", "v_o_softverision2", "v_o_softverision3", "v_o_materialcode1", "v_o_materialcode2", "v_o_materialcode3",
                                               "v_o_mac", "v_o_bt", "v_o_imei1", "v_o_imei2", "v_o_imei3", "v_o_meid", "v_o_netcode", "v_o_psn", "v_o_id1", "v_o_id2", "v_o_id3", "v_o_item1", "v_o_item2", "v_o_item3", "v_o_item4", "v_o_errmsg", "v_o_materialcode4", "v_o_materialcode5" };
            CallProcedure("CS_DLLGETSNINFO", pramName, ref param);
            oMakeCode = param[1]; oSaleCode = param[2]; oProdType = param[3]; oSoftVersion1 = param[4]; oSoftVersion2 = param[5]; oSoftVersion3 = param[6];
            oMaterialCode1 = param[7]; oMaterialCode2 = param[8]; oMaterialCode3 = param[9];
            oMAC = param[10]; oBT = param[11]; oIMEI1 = param[12]; oIMEI2 = param[13]; oIMEI3 = param[14]; oMEID = param[15]; oNetCode = param[16]; oPSN = param[17];
            oID1 = param[18]; oID2 = param[19]; oID3 = param[20]; oItem1 = param[21]; oItem2 = param[22]; oItem3 = param[23]; oItem4 = param[24];
            oErrMessage = param[25];
            oMaterialCode4 = param[26]; oMaterialCode5 = param[27];
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null")
                return true;
            return false;
        }
        #endregion
    }
}
