/*
 * Maps between the API model Actualization and the database entity Atualizacao. Outbound, booleans
 * become "1" or "0" strings. Inbound, only "1" reads back as true, so null or any other text gives
 * false. Converting to the entity carries no files, while converting back copies the entity's
 * already loaded Arquivos into Files.
 */
using _5net.DB.Models.Cen.DCI_Update5net;
using _5net8.ApiCalls.Models.Base;
using _5net8.ApiCalls.Models.Update;
using System;
using System.Collections.Generic;

namespace ApiFactory2net8.Services.Extensions
{
  public static class ActualizationExtensions
  {

    /// <summary>
    /// The ID is copied only when SetId is true. Otherwise atu_Codigo stays 0, which is how
    /// CreateAtualizacao builds a row to insert.
    /// </summary>
    public static Atualizacao GetFromActualizacao(this Actualization a, bool SetId=false)
    {
      Atualizacao ret= new Atualizacao() 
      {
          atu_Codigo = SetId? a.ID:0,
          atu_Ativo = a.Active ? "1" : "0",
          atu_Data = a.Date,
          atu_CodigoOperador = a.IdOperator,
          atu_CodigoProjeto = a.IdProject,
          atu_Obrigatoria = a.Mandatory ? "1" : "0",
          atu_AppVersion = a.AppVersion,
          atu_MainApp = a.MainApp
      };
      return ret;
    }

    public static Actualization GetActualization(this Atualizacao a)
    {
      // Date reads atu_Data.Value, so an entity with a null date throws InvalidOperationException
      // here.
      Actualization ret = new Actualization(){ID = a.atu_Codigo, Active = (a.atu_Ativo != null && a.atu_Ativo == "1") ? true:false, Date = a.atu_Data.Value, IdOperator = a.atu_CodigoOperador,
                                          IdProject = a.atu_CodigoProjeto, Mandatory = (a.atu_Obrigatoria != null && a.atu_Obrigatoria == "1") ? true:false, 
                                          AppVersion = a.atu_AppVersion, MainApp = a.atu_MainApp};
      // File IDs are positions in Arquivos, not database keys, so three files get IDs 0, 1 and 2.
      // A null size becomes 0, and a null version or folder becomes an empty string.
      int i = 0;
      foreach (var f in a.Arquivos)
      {
        ret.Files.Add(new ActualizationFile() 
        {
            ID=i++,
            FileName = f.aar_arquivo,
            FileDate = f.aar_DataModificacao,
            FileSize = f.aar_TamanhoArquivo.GetValueOrDefault(),
            IdActualization = f.aar_CodigoAtualizacao,
            Version = f.aar_Versao ?? "",
            Path = f.aar_Pasta ?? ""
        });
      }
      return ret;

    }
  }
}
