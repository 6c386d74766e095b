/*
 * Reads price lists and catalogue reference data (articles, groups, services, mobile categories,
 * reserves) from a per-country central database. Every public method uses the caller's token
 * country to pick a connection string from the inherited franquias collection. It opens a new
 * context for that call, queries and maps the entities to API view models, and disposes the
 * context before returning. Several lookups replace names with translations from
 * Additionnal_Languages rows whose adl_Code equals the requested language.
 */
using _5net.DB.Models.Cen.Context;
using _5net.DB.Models.Cen.DbIdeAllegroCentral;
using _5net.DB.Models.Cen.DbOmegaCentral;
using _5net.DB.Models.Cen.NotMapped;
using _5net.DB.Models.Cen.Providers;
using _5net8.ApiCalls.Models;
using _5net8.ApiCalls.Models.Base;
using _5net8.ApiCalls.Models.Base.ViewModels;
using _5net8.ApiCalls.Models.PressingFlow;
using _5net8.ApiCalls.Models.PressingFlow.Tracking;
using _5net8.ApiCalls.Models.Tracking.Category;

using ApiFactory2net8.Services.Stores;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ApiFactory2net8.Services.SrvDb
{
	/// <summary>
	/// Stateless apart from what the base class holds, so one instance can serve calls for any
	/// country.
	/// </summary>
	public class PriceListDbService : BaseDbService
	{
		public PriceListDbService(ILogger<BaseDbService> logger, IFranquiaStore franquiaStore) : base(logger, franquiaStore) { }

		/// <summary>
		/// Chooses between two raw SQL statements from PlSqls and maps the rows directly onto
		/// PlDefWeb through FromSqlRaw.
		/// </summary>
		public List<PlDefWeb> GetPriceListsWeb(TokenDetails td, bool OnlyPressingFlow)
		{
			var sql = "";
			var result = new List<PlDefWeb>();

			var cs = franquias.AllCountriesCS[td.Country].CS;
			using (var pdb = GetDB_IDE_AllegroCentralContext(cs))
			{
				try
				{
					if (OnlyPressingFlow)
						sql = PlSqls.SelPlConsiergerie;
					else
						sql = PlSqls.SelPl;

					result = pdb.PlDefWebs.FromSqlRaw(sql).ToList();
				}
				catch (Exception)
				{ throw; }
			}

			return result;
		}
		/// <summary>
		/// Builds one price list with its items, or returns null when no price table has the given
		/// code.
		/// </summary>
		public PFPriceList GetPriceListsWebByCodigo(TokenDetails td, int Codigo)
		{
			PFPriceList result = null;

			var cs = franquias.AllCountriesCS[td.Country].CS;
			using (var pdb = GetDB_IDE_AllegroCentralContext(cs))
			{
				try
				{
					// Include loads the items together with the table, so the loop below can walk
					// them without further queries.
					var tableprice = pdb.TabelaPrecoServicos
							.Include(t => t.Items)
							.Where(f => f.tps_Codigo == Codigo).FirstOrDefault();
					// Ordering rows are loaded in a separate query and joined in memory. This
					// query also runs when the table is not found.
					var peceordering = pdb.TabelaPrecoServicoOrdenacaoPecas.Where(f => f.tpo_CodigoTabelaPrecoServico == Codigo).ToList();
					if (tableprice != null)
						foreach (var item in tableprice.Items)
							item.TabelaPrecoServicoOrdenacaoPeca = peceordering.FirstOrDefault(f => f.tpo_CodigoPeca == item.tsi_CodigoPeca);

					if (tableprice != null)
					{
						result = new PFPriceList() { Codigo = tableprice.tps_Codigo, Name = tableprice.tps_Nome };
						result.Items.AddRange(
							from ri in tableprice.Items
							select new TPSDetail
							{
								CodigoPeca = ri.tsi_CodigoPeca,
								CodigoServico = ri.tsi_CodigoServico,
								CodigoCategorieMobile = ri.tsi_ID_MobileCategory,
								Default = ri.tsi_ServicoPadrao != null && ri.tsi_ServicoPadrao == "1",
								UM = ri.tsi_TipoMedida,
								PrixVariable = ri.tsi_ConfirmaPrecoLoja == "1",
								Value = ri.tsi_Valor,
								Order = ri.TabelaPrecoServicoOrdenacaoPeca != null ? ri.TabelaPrecoServicoOrdenacaoPeca.tpo_Ordenacao : 0
							}
							);
					}
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the articles (pieces) used by price-table items, with names translated into the
		/// given language where a translation exists.
		/// </summary>
		public List<PFPLShortWithGroup> GetArticles(TokenDetails td, bool OnlyConsiergerie = true, string language = "")
		{
			var result = new List<PFPLShortWithGroup>();

			var cs = franquias.AllCountriesCS[td.Country].CS;
			using (var pdb = GetDB_IDE_AllegroCentralContext(cs))
			{
				try
				{
					// Items are joined to tables on both the store company code and the table
					// code. When OnlyConsiergerie is true, only tables whose tps_Home is true
					// count; a null tps_Home excludes the table.
					var d = (
						from tps in pdb.TabelaPrecoServicos
						join tpsi in pdb.TabelaPrecoServicoItems
									on new { emp = tps.tps_CodigoEmpresaLoja, codigo = tps.tps_Codigo } equals
									 new { emp = tpsi.tsi_CodigoEmpresaLoja, codigo = tpsi.tsi_CodigoTabelaPrecoServico }
						where !OnlyConsiergerie || tps.tps_Home.HasValue && tps.tps_Home.Value
						select new { tps, tpsi }).Select(q => q.tpsi.tsi_CodigoPeca);
					// ToList runs the join in the database and Distinct removes duplicates in
					// memory. For example, a piece priced in three tables appears once.
					var arti = d.ToList().Distinct();
					// Filters Pecas to the collected codes, matching on the column named
					// pea_Codigo.
					var ar = pdb.Pecas.WhereBulkContains(arti, "pea_Codigo");
					var r = ar.Select(p =>
						new PFPLShortWithGroup
						{
							Codigo = p.pea_Codigo,
							Name = p.pea_Nome,
							CodigoGroup = p.pea_CodigoFamilia
						}).ToList();
					// Only translation rows for the requested language are read. Pieces without
					// one keep pea_Nome.
					var lgs = pdb.Additionnal_Languages.WhereBulkContains(arti, "adl_CodePea").Where(f => f.adl_Code == language).ToList();
					foreach (var l in lgs)
					{
						// Each matching row overwrites the name, so if a piece has two
						// translations the last one in the list wins.
						var ri = r.FirstOrDefault(f => f.Codigo == l.adl_CodePea);
						if (ri != null)
							ri.Name = l.Description;
					}
					result.AddRange(r);
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}

			return result;
		}
		/// <summary>
		/// Returns every mobile category with its label, with no filtering or translation.
		/// </summary>
		public List<PFPLShort> GetMobileCategories(TokenDetails td, string language = "")
		{
			var result = new List<PFPLShort>();

			var cs = franquias.AllCountriesCS[td.Country].CS;
			using (var pdb = GetDB_IDE_AllegroCentralContext(cs))
			{
				try
				{
					var r = pdb.CategoryMobiles.Select(p =>
						new PFPLShort
						{
							Codigo = p.ID,
							Name = p.LibelleCat
						}).ToList();
					result.AddRange(r);
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}

			return result;
		}
		/// <summary>
		/// Returns every article family, then replaces names using translations keyed on
		/// adl_codeGroupArticle.
		/// </summary>
		public List<PFPLShort> GetArticleGroups(TokenDetails td, string language = "")
		{
			var result = new List<PFPLShort>();

			var cs = franquias.AllCountriesCS[td.Country].CS;
			using (var pdb = GetDB_IDE_AllegroCentralContext(cs))
			{
				try
				{
					var r = pdb.PecaFamilia.Select(p =>
						new PFPLShort
						{
							Codigo = p.pfa_Codigo,
							Name = p.pfa_Nome
						}).ToList();
					var art = r.Select(f => f.Codigo).Distinct();
					var lgs = pdb.Additionnal_Languages.WhereBulkContains(art, "adl_codeGroupArticle").Where(f => f.adl_Code == language).ToList();
					foreach (var l in lgs)
					{
						var ri = r.FirstOrDefault(f => f.Codigo == l.adl_codeGroupArticle);
						if (ri != null)
							ri.Name = l.Description;
					}
					result.AddRange(r);
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}

			return result;
		}
		/// <summary>
		/// Returns every service group with its stored name, with no translation step.
		/// </summary>
		public List<PFPLShort> GetServiceGroups(TokenDetails td, string language = "")
		{
			var result = new List<PFPLShort>();

			var cs = franquias.AllCountriesCS[td.Country].CS;
			using (var pdb = GetDB_IDE_AllegroCentralContext(cs))
			{
				try
				{
					var r = pdb.ServicoGrupos.Select(p =>
						new PFPLShort
						{
							Codigo = p.sgr_Codigo,
							Name = p.sgr_Nome
						}).ToList();
					result.AddRange(r);
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}

			return result;
		}

		/// <summary>
		/// Mirrors GetArticles for services. It collects the distinct service codes from
		/// price-table items, loads those services, and overlays translations keyed on adl_CodeSvr.
		/// </summary>
		public List<PFService> GetServicos(TokenDetails td, bool OnlyConsiergerie = true, string language = "")
		{
			var result = new List<PFService>();

			var cs = franquias.AllCountriesCS[td.Country].CS;
			using (var pdb = GetDB_IDE_AllegroCentralContext(cs))
			{
				try
				{
					var d = (
						from tps in pdb.TabelaPrecoServicos
						join tpsi in pdb.TabelaPrecoServicoItems
									on new { emp = tps.tps_CodigoEmpresaLoja, codigo = tps.tps_Codigo } equals
									 new { emp = tpsi.tsi_CodigoEmpresaLoja, codigo = tpsi.tsi_CodigoTabelaPrecoServico }
						where !OnlyConsiergerie || tps.tps_Home.HasValue && tps.tps_Home.Value
						select new { tps, tpsi }).Select(q => q.tpsi.tsi_CodigoServico);
					var svr = d.ToList().Distinct();
					var ar = pdb.Servicos.WhereBulkContains(svr, "svr_Codigo");
					var r = ar.Select(s =>
					new PFService
					{
						Codigo = s.svr_Codigo,
						Name = s.svr_Nome,
						CodigoGroup = s.svr_CodigoGrupo,
						TauxTVA = s.svr_PctImposto
					}).ToList();

					var lgs = pdb.Additionnal_Languages.WhereBulkContains(svr, "adl_CodeSvr").Where(f => f.adl_Code == language).ToList();
					foreach (var l in lgs)
					{
						var ri = r.FirstOrDefault(f => f.Codigo == l.adl_CodeSvr);
						if (ri != null)
							ri.Name = l.Description;
					}
					result.AddRange(r);
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}

			return result;
		}
		/// <summary>
		/// Returns every defect observation (reserve), translated through adl_CodeRes rows matching
		/// lang.
		/// </summary>
		public List<PFPLShort> GetReserves(TokenDetails td, bool v, string lang, bool OnlyActives = true)
		{
			var result = new List<PFPLShort>();

			var cs = franquias.AllCountriesCS[td.Country].CS;
			using (var pdb = GetDB_IDE_AllegroCentralContext(cs))
			{
				try
				{
					var r = pdb.ObservacaoDefeitos.Select(p =>
						new PFPLShort
						{
							Codigo = p.obd_Codigo,
							Name = p.obd_Nome
						}).ToList();
					var art = r.Select(f => f.Codigo).Distinct();
					var lgs = pdb.Additionnal_Languages.WhereBulkContains(art, "adl_CodeRes").Where(f => f.adl_Code == lang).ToList();
					foreach (var l in lgs)
					{
						var ri = r.FirstOrDefault(f => f.Codigo == l.adl_CodeRes);
						// Reserves without a translation keep obd_Nome. Where several translations
						// exist, the last one applied wins.
						if (ri != null)
							ri.Name = l.Description;
					}
					result.AddRange(r);
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}

			return result;
		}
	}
}
