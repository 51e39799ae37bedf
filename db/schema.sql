-- Stands in for the page's SQL Server trading database: the order-history table and the stored procedures
-- the page calls. `trading` holds the forms called when DBDSNBit is not 1, `trading_dsn` the longer forms.
CREATE DATABASE IF NOT EXISTS trading;
CREATE DATABASE IF NOT EXISTS trading_dsn;
CREATE USER IF NOT EXISTS 'trading'@'%' IDENTIFIED BY 'trading_pw';
GRANT ALL ON trading.* TO 'trading'@'%';
GRANT ALL ON trading_dsn.* TO 'trading'@'%';

CREATE TABLE IF NOT EXISTS trading.OrderHistory (
    nId BIGINT,
    sDealerCode VARCHAR(255),
    nMessageCode BIGINT,
    nErrorCode BIGINT,
    sSymbol VARCHAR(255),
    sSeries VARCHAR(255),
    nOrderType BIGINT,
    nBuyOrSell BIGINT,
    nTotalQuantity BIGINT,
    nPrice BIGINT,
    nOrderNumber BIGINT,
    nTransactionTime BIGINT,
    sReasonString VARCHAR(255),
    nTimeStamp BIGINT,
    sClientCode VARCHAR(255),
    sAccountCode VARCHAR(255),
    nDisclosedQuantity BIGINT,
    nTriggerPrice BIGINT,
    nUserID BIGINT,
    nGoodTillDays BIGINT,
    nProOrClient BIGINT,
    sParticipantCode VARCHAR(255),
    sCPBrokerCode VARCHAR(255),
    sRemarks VARCHAR(255),
    nIOC BIGINT,
    nGTC BIGINT,
    nDay BIGINT,
    nSL BIGINT,
    nMarket BIGINT,
    nTotalQuantityRemaining BIGINT,
    nQuantityTradedToday BIGINT,
    nQuantityTraded BIGINT,
    nTradeNumber BIGINT,
    nTokenNumber BIGINT,
    cOpenClose CHAR(1),
    cCoverUncover CHAR(1),
    cGiveUpFlag CHAR(1),
    sInstrumentName VARCHAR(255),
    nExpiryDate BIGINT,
    nStrikePrice BIGINT,
    sOptionType VARCHAR(255),
    nCALevel BIGINT,
    nBookType BIGINT,
    nMarketSegmentId BIGINT,
    dCurrentTime DATETIME,
    nTableId BIGINT,
    nProductType BIGINT,
    sAmoID VARCHAR(255),
    sGroupAdminCode VARCHAR(255),
    sClientDealerCode VARCHAR(255),
    nLegIndicator BIGINT,
    sLegInfo VARCHAR(255),
    nPriceDiff BIGINT,
    nPreMarket BIGINT,
    nAON BIGINT,
    nHandInst BIGINT,
    nOMSId BIGINT,
    nAlgoFlag BIGINT,
    sBookingRef VARCHAR(255),
    sInitiatorDealerId VARCHAR(255),
    sModifiedDealerId VARCHAR(255),
    nMatchedInd BIGINT,
    sExchTradeNumber VARCHAR(255),
    nStrategyId BIGINT,
    nSLLimitPrice BIGINT,
    nSLTriggerPrice BIGINT,
    nSLJumpPrice BIGINT,
    nLTPJumpPrice BIGINT,
    nProfitOrderPrice BIGINT,
    sSLBMOrderType VARCHAR(255)
);

CREATE OR REPLACE PROCEDURE trading.stp_GetOrderHistory(DealerId VARCHAR(255), SerialNo BIGINT)
    SELECT * FROM trading.OrderHistory WHERE sDealerCode = DealerId AND nId = SerialNo;

CREATE OR REPLACE PROCEDURE trading.stp_GetOrderHistoryByClient(DealerId VARCHAR(255), ClientCode VARCHAR(255), SerialNo BIGINT)
    SELECT * FROM trading.OrderHistory WHERE sDealerCode = DealerId AND sClientCode = ClientCode AND nId = SerialNo;

CREATE OR REPLACE PROCEDURE trading_dsn.stp_GetOrderHistory(DealerId VARCHAR(255), SerialNo BIGINT, Flag CHAR(1))
    CALL trading.stp_GetOrderHistory(DealerId, SerialNo);

CREATE OR REPLACE PROCEDURE trading_dsn.stp_GetOrderHistoryByClient(DealerId VARCHAR(255), ClientCode VARCHAR(255), SerialNo BIGINT,
        Flag CHAR(1), P5 INT, P6 INT, P7 INT, P8 INT, P9 VARCHAR(255), P10 VARCHAR(255), P11 VARCHAR(255), P12 INT)
    CALL trading.stp_GetOrderHistoryByClient(DealerId, ClientCode, SerialNo);
