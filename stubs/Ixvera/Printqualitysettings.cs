// Stands in for the controller's print quality enums (Ixvera.IFace.Printqualitysettings).
namespace Ixvera.IFace.Printqualitysettings
{
    public enum RenderingIntent { ICC_ABSOLUTE, ICC_PERCEPTUAL, ICC_RELATIVE, ICC_SATURATION }

    public enum BlackpointCompensation { BPC_CSA_207E, BPC_ISO_15311, BPC_DISABLED }

    public enum ImageMoireReduction { IMR_AUTOMATIC, IMR_NONE, IMR_FULL, IMR_UPSAMPLE_ONLY }

    public enum OverruleEmbeddedProfileIntent { OPI_NO, OPI_YES, OPI_FROM_PDF }
}
