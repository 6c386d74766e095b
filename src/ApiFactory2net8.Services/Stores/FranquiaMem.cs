/*
 * Defines an immutable positional record holding one country entry's codes and CS text.
 */
using _5net8.Utils.Models;

namespace ApiFactory2net8.Services.Stores
{
    public record FranquiaMem(int CodigoCountry, string IsoCountry, int CodigoLoja, int CodigoPL, int CodigoCliB2B, string CS);
}
