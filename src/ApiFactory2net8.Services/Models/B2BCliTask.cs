using System;
using System.Threading.Tasks;

namespace ApiFactory2net8.Services.Models
{
    /// <summary>
    /// Esta classe é útilizada para cria uma menor estrutura hierarquica possível, que será uma Task OnFleet. Esta Task sao tarefas onde serao
    /// alocadas (atreladas) um ou mais tarefas.
    /// </summary>
    public class B2BCliTask : IEquatable<B2BCliTask>
  {
    public int CodigoB2BCliente { get; set; }
    public int? CodigoLoja { get; set; }
    public string Name { get; set; }
    public string TeamId { get; set; }
    public string DestId { get; set; }
    public bool IsPickup { get; set; } = false;
    public string WorkerName { get; set; }

    /// <summary>
    /// Identity is client code, team, destination and pickup flag. Tasks that differ only in
    /// CodigoLoja, Name or WorkerName compare equal.
    /// </summary>
    public bool Equals(B2BCliTask? other)
    {
      bool ret = false;
      if (other == null)
        return false;
      else
      {
        ret = CodigoB2BCliente == other.CodigoB2BCliente && TeamId == other.TeamId && DestId == other.DestId && IsPickup == other.IsPickup;
        return ret;
      }
    }

    public override int GetHashCode()
    {
      // Uses exactly the fields Equals compares, so equal tasks hash alike. Null strings count as
      // 0, and the weighted sum may wrap past int range.
      int tot = CodigoB2BCliente.GetHashCode() * 10001 + (TeamId?.GetHashCode() ?? 0) * 1001 + (DestId?.GetHashCode() ?? 0) * 101 + IsPickup.GetHashCode();
      return tot;
    }
  }

}
