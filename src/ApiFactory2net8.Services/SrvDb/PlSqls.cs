/*
 * SQL text constants that list price tables (TabelaPrecoServico) with the date of their most
 * recent change in LogAlteracaoTabelaServico. Log rows are matched to a table on both the shop
 * company code and the table code. Each query aliases its columns to Codigo, Name, LastChangeDate
 * and UserWhoChanged, so all three return the same row shape.
 */
using System.Linq;

namespace ApiFactory2net8.Services.SrvDb
{
    public static class PlSqls
    {
        /// <summary>
        /// Left join plus latest-date filter. A table with no log rows still appears, with a null
        /// date and user. If two log rows share the latest date, the table appears once for each of
        /// them.
        /// </summary>
        public const string SelPl = @"
            select	tps_Codigo as Codigo, 
                    tps_Nome as Name, 
                    lts_DataLog as LastChangeDate, 
                    lts_NomeOperadorOperouAcorde as UserWhoChanged
            from	TabelaPrecoServico tps
            left join	LogAlteracaoTabelaServico l on 
			            tps.tps_CodigoEmpresaLoja = l.lts_CodigoEmpresaLoja  and 
			            tps_Codigo = l.lts_CodigoTabelaPrecoServico
            where	l.lts_DataLog is null or 
		            l.lts_DataLog = (select max(lts_DataLog) from LogAlteracaoTabelaServico l2
						             where  tps.tps_CodigoEmpresaLoja = l2.lts_CodigoEmpresaLoja  
								            and tps_Codigo = l2.lts_CodigoTabelaPrecoServico )
            ";


        /// <summary>
        /// Only tables with tps_Home = 1 are listed. The latest date comes from a correlated
        /// subquery, so each table yields exactly one row, and UserWhoChanged is always null.
        /// </summary>
        public const string SelPlConsiergerie = @"

            select	tps_Codigo as Codigo, 
                    tps_Nome as Name, 
                    (select max(l2.lts_DataLog) from LogAlteracaoTabelaServico l2
						             where  tps.tps_CodigoEmpresaLoja = l2.lts_CodigoEmpresaLoja  
								            and tps_Codigo = l2.lts_CodigoTabelaPrecoServico ) as LastChangeDate, 
                    null as UserWhoChanged
            from	TabelaPrecoServico tps
            where	
                    tps.tps_Home=1 
";



        /// <summary>
        /// Same as SelPl, limited to tps_Home = 1. The parentheses are required because AND binds
        /// tighter than OR; without them, the home filter would apply only to tables that have no
        /// log rows.
        /// </summary>
        public const string SelPlConsiergerieOld = @"
            select	tps_Codigo as Codigo, 
                    tps_Nome as Name, 
                    lts_DataLog as LastChangeDate, 
                    lts_NomeOperadorOperouAcorde as UserWhoChanged
            from	TabelaPrecoServico tps
            left join	LogAlteracaoTabelaServico l on 
			            tps.tps_CodigoEmpresaLoja = l.lts_CodigoEmpresaLoja  and 
			            tps_Codigo = l.lts_CodigoTabelaPrecoServico
            where	
                    tps.tps_Home=1 And
                    (l.lts_DataLog is null or 
		            l.lts_DataLog = (select max(lts_DataLog) from LogAlteracaoTabelaServico l2
						             where  tps.tps_CodigoEmpresaLoja = l2.lts_CodigoEmpresaLoja  
								            and tps_Codigo = l2.lts_CodigoTabelaPrecoServico )
                    )";

    }
}
