/*
 * Returns a dealer's order history as delimited plain text, and only on the first load of the
 * page, not on postbacks. OrderHistory takes its parameters from one of three places: the plain
 * query string, an enct value that is Base64-decoded (type 1), or an enct value that is
 * TDES-decrypted (type 2). Each set of parameters is logged through MaskSecrets before use. It
 * then opens either the database named in those parameters or the configured default, and calls
 * one of two stored procedures. The colSeq columns of the first result table are copied into
 * dtNew, and ProcessDataTable turns that table into the response body.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;

public partial class FrontEnd_OrderHistory : System.Web.UI.Page
{
    /// <summary>
    /// These are filled from nvQS and stay empty when their key is absent. An empty DBIP selects
    /// the configured connection string, and an empty CallNTradeClient selects the procedure that
    /// takes no client code.
    /// </summary>
    string DBIP = "";
    string DBName = "";
    string DBUID = "";
    string DBPWD = "";
    string lnSerialNo = "";
    string CallNTradeClient = "";
    string DBDSNBit = "";
    string DealerId = "";
    /// <summary>
    /// These are the default separators, and the colsep and rowsep parameters replace them.
    /// </summary>
    string colsep = "~";
    string rowsep = "\r\n";
    string strRes = string.Empty;
    System.Data.DataTable dtNew = new System.Data.DataTable();
    /// <summary>
    /// The pipe-separated names set both the columns of dtNew and their output order. Every name
    /// must also be a column of the first result table; otherwise the copy loop throws and the
    /// request ends with status 500.
    /// </summary>
    string colSeq = "nId|sDealerCode|nMessageCode|nErrorCode|sSymbol|sSeries|nOrderType|nBuyOrSell|nTotalQuantity|nPrice|nOrderNumber|nTransactionTime|sReasonString|nTimeStamp|sClientCode|sAccountCode|nDisclosedQuantity|nTriggerPrice|nUserID|nGoodTillDays|nProOrClient|sParticipantCode|sCPBrokerCode|sRemarks|nIOC|nGTC|nDay|nSL|nMarket|nTotalQuantityRemaining|nQuantityTradedToday|nQuantityTraded|nTradeNumber|nTokenNumber|cOpenClose|cCoverUncover|cGiveUpFlag|sInstrumentName|nExpiryDate|nStrikePrice|sOptionType|nCALevel|nBookType|nMarketSegmentId|dCurrentTime|nTableId|nProductType|sAmoID|sGroupAdminCode|sClientDealerCode|nLegIndicator|sLegInfo|nPriceDiff|nPreMarket|nAON|nHandInst|nOMSId|nAlgoFlag|sBookingRef|sInitiatorDealerId|sModifiedDealerId|nMatchedInd|sExchTradeNumber|nStrategyId|nSLLimitPrice|nSLTriggerPrice|nSLJumpPrice|nLTPJumpPrice|nProfitOrderPrice|sSLBMOrderType";
    System.Data.DataSet dsRes = new System.Data.DataSet();
    /// <summary>
    /// Holds whichever parameter set was chosen; all later reads go through it rather than Request.
    /// </summary>
    System.Collections.Specialized.NameValueCollection nvQS = new System.Collections.Specialized.NameValueCollection();

    protected void Page_Load(object sender, EventArgs e)
    {
        // Postbacks run no query and write nothing.
        if (!Page.IsPostBack)
        {
            OrderHistory();
        }
    }

    public bool OrderHistory()
    {
        // When a param key is present, the whole body is skipped, nothing is written, and the
        // method still returns true.
        if (Request.QueryString["param"] == null)
        {
            #region Key Generated from Different Sources
            try
            {
                string type = Request.QueryString["type"];
                // Only type 1 or 2 with an enct value takes the decoding paths. Any other type, or
                // a missing enct, falls back to the raw query string.
                if (type == "1" || type == "2")//1. Old, 2. New
                {
                    if (Request.QueryString["enct"] != null)
                    {
                        string enct = Request.QueryString["enct"];

                        #region Type 1: Old Encryption Mechanism
                        if (type == "1")
                        {
                            string decodedQuery = string.Empty;
                            byte[] decbuff = null;
                            // Malformed Base64 is swallowed and decodedQuery stays empty. nvQS
                            // then has no keys, so every field keeps its default.
                            try
                            {
                                decbuff = Convert.FromBase64String(enct);
                            }
                            catch { }

                            if (decbuff != null)
                            {
                                decodedQuery = System.Text.Encoding.ASCII.GetString(decbuff);
                            }
                            // The decoded string is parsed twice: once for the masked log entry
                            // and once for nvQS.
                            FT.GenericBL.ErrorLog.WriteLog("OrderHistory.aspx", "3.OrderHistoryParameter", MaskSecrets(HttpUtility.ParseQueryString(decodedQuery)));
                            nvQS = HttpUtility.ParseQueryString(decodedQuery);
                        }
                        #endregion

                        #region Type 2: New Encryption Mechanism
                        else if (type == "2")
                        {
                            // The decrypted text is expected to be in query-string form, as in
                            // key=value&key=value.
                            nvQS = HttpUtility.ParseQueryString(FT.TradingBL.CommonMethods.DecryptTDES(enct, FT.GenericBL.ConfigManager.WAVE_API_KEY));
                            FT.GenericBL.ErrorLog.WriteLog("OrderHistory.aspx", "2.OrderHistoryParameter", MaskSecrets(nvQS));
                        }
                        #endregion
                    }
                    else
                    {
                        nvQS = Request.QueryString;
                        FT.GenericBL.ErrorLog.WriteLog("OrderHistory.aspx", "1.Backworrd Compatible", MaskSecrets(nvQS));
                    }
                }
                else
                {
                    nvQS = Request.QueryString;
                    FT.GenericBL.ErrorLog.WriteLog("OrderHistory.aspx", "1.Backworrd Compatible", MaskSecrets(nvQS));
                }
            #endregion  

                #region Assigning Parameters to Variable
                if (nvQS["DBIP"] != null)
                {
                    DBIP = nvQS["DBIP"].Trim();
                }

                if (nvQS["DBName"] != null)
                {
                    DBName = nvQS["DBName"].Trim();
                }

                if (nvQS["DBUID"] != null)
                {
                    DBUID = nvQS["DBUID"].Trim();
                }

                if (nvQS["DBPWD"] != null)
                {
                    DBPWD = nvQS["DBPWD"].Trim();
                }

                if (nvQS["lnSerialNo"] != null)
                {
                    lnSerialNo = nvQS["lnSerialNo"].Trim();
                }

                if (nvQS["CallNTradeClient"] != null)
                {
                    CallNTradeClient = nvQS["CallNTradeClient"].Trim();
                }

                if (nvQS["DBDSNBit"] != null)
                {
                    DBDSNBit = nvQS["DBDSNBit"].Trim();
                }

                if (nvQS["DealerId"] != null)
                {
                    DealerId = nvQS["DealerId"].Trim();
                }

                // The separators are taken untrimmed so that whitespace separators such as a tab
                // survive, unlike the trimmed values above.
                if (nvQS["colsep"] != null)
                {
                    colsep = nvQS["colsep"];
                }

                if (nvQS["rowsep"] != null)
                {
                    rowsep = nvQS["rowsep"];
                }
                #endregion

                #region getOrdersByIndicesByClient

                string[] arrSeq = colSeq.Trim().Split('|');
                if (arrSeq.Length > 0)
                {
                    for (int idx = 0; idx < arrSeq.Length; idx++)
                    {
                        dtNew.Columns.Add(arrSeq[idx].Trim());
                    }
                }
                #region Database Connection
                String strCon = string.Empty;
                // DbConnectionStringBuilder formats the four values as key=value pairs and quotes
                // any value that contains characters such as ';'.
                if (DBIP != "")
                {
                    DbConnectionStringBuilder conBuilder = new DbConnectionStringBuilder();
                    conBuilder["Server"] = DBIP;
                    conBuilder["DataBase"] = DBName;
                    conBuilder["Uid"] = DBUID;
                    conBuilder["Pwd"] = DBPWD;
                    strCon = conBuilder.ConnectionString;
                }
                else
                {
                    strCon = FT.GenericBL.GenericConfigManager.ODIN_CONN_STRING;
                }
                #endregion

                Database dbase = DatabaseFactory.CreateDatabase(strCon, true);

                // With DBDSNBit "1", extra trailing values are passed. ExecuteDataSet matches the
                // values to the procedure's parameters by position, so their order and count must
                // match the procedure's definition.
                if (DBDSNBit == "1")
                {
                    if (CallNTradeClient == "")
                    {
                        dsRes = dbase.ExecuteDataSet("stp_GetOrderHistory", DealerId, lnSerialNo, "A");
                    }
                    else
                    {
                        dsRes = dbase.ExecuteDataSet("stp_GetOrderHistoryByClient", DealerId, CallNTradeClient, lnSerialNo, "A", 0, 0, 0, 0, null, null, null, 0);
                    }
                }
                else
                {
                    if (CallNTradeClient == "")
                    {
                        dsRes = dbase.ExecuteDataSet("stp_GetOrderHistory", DealerId, lnSerialNo);
                    }
                    else
                    {
                        dsRes = dbase.ExecuteDataSet("stp_GetOrderHistoryByClient", DealerId, CallNTradeClient, lnSerialNo);
                    }
                }

                #region Create Dataset With New Columns
                // Only Tables[0] is read; any further result tables are ignored. When it has no
                // rows, the body is the literal text "No record found".
                if (dsRes != null && dsRes.Tables[0].Rows.Count > 0)
                {
                    for (int irow = 0; irow < dsRes.Tables[0].Rows.Count; irow++)
                    {
                        // Each row is added before it is filled. Because dtNew starts empty,
                        // Rows[irow] is the row that was just added and lines up with the source
                        // row of the same index.
                        System.Data.DataRow dtrow = dtNew.NewRow();
                        dtNew.Rows.Add(dtrow);
                        for (int icol = 0; icol < arrSeq.Length; icol++)
                        {
                            dtNew.Rows[irow][arrSeq[icol].Trim()] = dsRes.Tables[0].Rows[irow][arrSeq[icol].Trim()];
                        }
                    }

                    strRes = ProcessDataTable(dtNew, colsep, rowsep);

                    Response.Write(strRes);
                    return true;
                }
                else
                {
                    strRes = "No record found";
                    Response.Write(strRes);
                }
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                // The exception is logged, not rethrown, so the client sees only the status code
                // and whatever was written before the failure.
                Response.StatusCode = 500;
                FT.LogWriter.WriteLog("OrderHistory.aspx", "Page_Load", ex.ToString(), "PG");
            }
        }
        return true;
    }

    private static string MaskSecrets(NameValueCollection values)
    {
        // ParseQueryString(string.Empty) gives the collection type whose ToString re-encodes the
        // pairs as a query string; a plain NameValueCollection would print its type name. The copy
        // leaves the caller's collection untouched. Remove drops every DBPWD value, and a null
        // input logs an empty string.
        NameValueCollection copy = HttpUtility.ParseQueryString(string.Empty);
        if (values != null)
        {
            copy.Add(values);
        }
        copy.Remove("DBPWD");
        return copy.ToString();
    }

    /// <summary>
    /// In each row, every cell value is followed by colsep, and rowsep goes between rows. For
    /// example, with "~" and CRLF, the rows (1,A) and (2,B) become "1~A~\r\n2~B~". A single-column
    /// table gets no colsep at all.
    /// </summary>
    public static String ProcessDataTable(DataTable dt, string colsep, string rowsep)
    {
        string strTable = string.Empty;
        try
        {
            int colcount = dt.Columns.Count;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The builder's length decides whether a separator is needed, so rowsep never
                // leads the output.
                if (sb.Length != 0)
                {
                    sb.Append(rowsep);
                }
                for (int j = 0; j < colcount; j++)
                {
                    if (colcount == 1)
                    {
                        sb.Append(dt.Rows[i][j].ToString());
                    }
                    else
                    {
                        sb.Append(dt.Rows[i][j].ToString()).Append(colsep);
                    }
                }
            }
            strTable = sb.ToString();
        }
        catch (Exception ex)
        {
            // On error, the partly built text is discarded and an empty string is returned.
            FT.LogWriter.WriteLog("OrderHistory.aspx", "ProcessDataTable", ex.ToString(), "FE");
        }
        return strTable;
    }
}
