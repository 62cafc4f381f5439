/*
 * Defines empty interfaces and the records that implement them for the livestock and billing
 * modules. Each record holds the service provider, and some also hold the document types to print
 * per office. The interfaces declare no members, so a worker carries only its constructor data. As
 * records, two workers of the same type built from the same arguments compare equal.
 */
using Lordaren.Core.UI;
using Lordaren.Elevage.UIWorkers;

namespace Lordaren.Elevage.UIWorkers
{
    public interface IEditionMasseUIWorker;

    public interface IEditionPonctuelleUIWorker;

    public interface IEditionRelancesUIWorker;

    public interface IEnregistreReponsesUIWorker;

    public interface IHistoriqueEditionsUIWorker;

    public interface IBilanBoucBovinElecUIWorker;

    public record EditionMasseElevageUIWorker(IServiceProvider Services) : IEditionMasseUIWorker;

    /// <summary>
    /// The base record is left unsealed so this one can derive from it, which also makes it an
    /// IEditionMasseUIWorker. Record equality checks the runtime type, so a base and a derived
    /// worker with the same provider are not equal.
    /// </summary>
    public sealed record EditionMasseCotisationElevageUIWorker(IServiceProvider Services) : EditionMasseElevageUIWorker(Services);

    public sealed record EditionPonctuelleElevageUIWorker(IServiceProvider Services) : IEditionPonctuelleUIWorker;

    public sealed record EditionRelancesElevageUIWorker(IServiceProvider Services) : IEditionRelancesUIWorker;

    public sealed record EnregistreReponsesElevageUIWorker(IServiceProvider Services) : IEnregistreReponsesUIWorker;

    public sealed record HistoriqueEditionsElevageUIWorker(IServiceProvider Services) : IHistoriqueEditionsUIWorker;

    /// <summary>
    /// ListeBouclesType is a Type value, not an instance, and nothing here checks which type it is.
    /// </summary>
    public sealed record BilanBoucBovinElecUIWorker(IServiceProvider Services, Type ListeBouclesType) : IBilanBoucBovinElecUIWorker;
}

namespace Lordaren.Facturation.UIWorkers
{
    public interface IEditionFactureUIWorker;

    public interface IAdhesionPrelevementAutomatiqueUIWorker;

    /// <summary>
    /// The billing records reuse the livestock interfaces IEditionRelancesUIWorker,
    /// IEnregistreReponsesUIWorker and IHistoriqueEditionsUIWorker. Each of those interfaces
    /// therefore has several implementations, and a choice made by interface alone does not single
    /// one out.
    /// </summary>
    public sealed record EditionRelancesFactureUIWorker(IServiceProvider Services) : IEditionRelancesUIWorker;

    public sealed record EnregistreReponsesFactureUIWorker(IServiceProvider Services) : IEnregistreReponsesUIWorker;

    public sealed record HistoriqueEditionsFactureUIWorker(IServiceProvider Services) : IHistoriqueEditionsUIWorker;

    public sealed record HistoriqueEditionsCommandeUIWorker(IServiceProvider Services) : IHistoriqueEditionsUIWorker;

    /// <summary>
    /// Both dictionaries map an office to a document type. Dictionary does not override Equals, so
    /// record equality compares them by reference, not by content.
    /// </summary>
    public sealed record EditionFactureUIWorker(IServiceProvider Services, LordarenPublipostageDictionary LettresRenvoiCheque, LordarenPublipostageDictionary DetailsTitre) : IEditionFactureUIWorker;

    public sealed record AdhesionPrelAutoElevageUIWorker(IServiceProvider Services, LordarenPublipostageDictionary Adhesions, LordarenPublipostageDictionary Avenants) : IAdhesionPrelevementAutomatiqueUIWorker;
}

namespace Lordaren.Facturation.Winforms.KryptonToolkit.Forms.CompteTiers
{
    public interface ITiersLoader;

    public sealed class TiersLoader : ITiersLoader;
}

namespace Lordaren.Progs.GestIpg.Common
{
    public abstract record BaseMajFormLoader;

    /// <summary>
    /// BaseMajFormLoader has no members, so code holding the base type must test for this record to
    /// reach Services.
    /// </summary>
    public sealed record ElevageMajFormLoader(IServiceProvider Services) : BaseMajFormLoader;
}
