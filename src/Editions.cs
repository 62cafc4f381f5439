/*
 * Office codes and member-less classes that name printable documents. The classes carry nothing
 * but their type, which fits the values of LordarenPublipostageDictionary, whose keys are
 * Organisme records holding an office code.
 */
namespace Lordaren.Elevage
{
    public static class BasRhinGlobals
    {
        public const string ServiceElevage67 = "SE67";
    }

    public static class AlsaceGlobals
    {
        public const string ServiceElevageAlsace = "SEA";
        public const string GdsAlsace = "GDSA";
    }

    public static class RegionAlsaceGlobals
    {
        public const string ServiceElevageCara = "CARA";
    }

    public static class InterDepAlsaceGlobals
    {
        public const string ServiceElevageCaia = "CAIA";
    }
}

namespace Lordaren.Elevage.Editions.Publipostages.InterDepAlsace
{
    public sealed class ListeBouclesElectroniques;
}

namespace Lordaren.Facturation.Editions.Publipostages.BasRhin
{
    public sealed class LettreRenvoiCheque;

    /// <summary>
    /// A DetailTitre class exists in four namespaces, and each is a distinct type, so code must
    /// qualify the namespace to pick one office's version.
    /// </summary>
    public sealed class DetailTitre;
}

namespace Lordaren.Facturation.Editions.Publipostages.Alsace
{
    public sealed class LettreRenvoiChequeAlsace;

    public sealed class DetailTitre;

    public sealed class AdhesionPrelevementAutoAlsace;

    public sealed class AvenantPrelevementAutoAlsace;
}

namespace Lordaren.Facturation.Editions.Publipostages.RegionAlsace
{
    public sealed class LettreRenvoiChequeRegionAlsace;

    public sealed class DetailTitre;

    public sealed class AdhesionPrelevementAutoRegionAlsace;

    public sealed class AvenantPrelevementAutoRegionAlsace;
}

namespace Lordaren.Facturation.Editions.Publipostages.InterDepAlsace
{
    public sealed class LettreRenvoiChequeInterDepAlsace;

    public sealed class DetailTitre;

    public sealed class AdhesionPrelevementAutoInterDepAlsace;
}

namespace Lordaren.Facturation.Editions.Publipostages.GdsAlsace
{
    public sealed class LettreRenvoiChequeGdsAlsace;
}
