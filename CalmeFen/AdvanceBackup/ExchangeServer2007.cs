using System.Collections;


namespace AdvanceBackup
{
    /// <summary>
    /// Mail server 2007: checks the installation and lists its storage groups and stores through
    /// the 64-bit helper program, in the same tree form as ExchangeServer.FillExchangeview.
    /// </summary>
    class ExchangeServer2007
    {
        /// <summary>
        /// Returns 1 when version 2007 is set up and its Information Store service is installed,
        /// else 0.
        /// </summary>
        public long IsExchange()
        {
            ExchangeServer objExchangeServer = new ExchangeServer();
            objExchangeServer.GetExchangeVersionInfo();
            return objExchangeServer.ExchangeVersion == 2007 ? objExchangeServer.IsExchange() : 0;
        }

        public void FillExchangeTreefor2007(ref string ServerName, ref Hashtable m_ExchangeDB)
        {
            new ExchangeServer().FillStoreTree(ExchangeServer.HelperPath(2007), ref ServerName, ref m_ExchangeDB);
        }
    }
}
