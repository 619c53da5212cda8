/*
 * Maps each ProductTechnology value to its display title, taken from the matching AppResources
 * string. Each listed member has its own case returning its own resource entry. A value the switch
 * does not list still gets a result and never throws: it falls to the default branch and is shown
 * as raw enum text. This includes a member added to the enum later without a case here, and a
 * number cast to the enum that matches no member.
 */
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.Extensions
{
    public static class ProductTechnologyExtensions
    {
        public static string LocalizeTitle(this ProductTechnology technology)
        {
            // Cases are matched by enum value, so the order of the cases does not matter. Each
            // case needs its own resource key, and the key names do not always follow the member
            // names one to one.
            switch (technology)
            {
                case ProductTechnology.Undefined:
                    return AppResources.label_technology_undefined;
                case ProductTechnology.Laser:
                    return AppResources.label_technology_laser;
                case ProductTechnology.Punching:
                    return AppResources.label_technology_punching;
                case ProductTechnology.Combined:
                    return AppResources.label_technology_combined;
                case ProductTechnology.Bending:
                    return AppResources.label_technology_bending;
                case ProductTechnology.Software:
                    return AppResources.label_technology_software;
                case ProductTechnology.Co2Laser:
                    return AppResources.label_technology_co2laser;
                case ProductTechnology.SolidStateLaser:
                    return AppResources.label_technology_solidstatelaser;
                case ProductTechnology.MarkingLaser:
                    return AppResources.label_technology_markinglaser;
                case ProductTechnology.AquaCut:
                    return AppResources.label_technology_aquacut;
                case ProductTechnology.Shear:
                    return AppResources.label_technology_shear;
                case ProductTechnology.Automation:
                    return AppResources.label_technology_automation;
                case ProductTechnology.LaserCutting2D:
                    return AppResources.label_technology_2dlasercutting;
                case ProductTechnology.LaserCutting3D:
                    return AppResources.label_technology_3dlasercutting;
                case ProductTechnology.Printing3D:
                    return AppResources.label_technology_3dprinting;
                case ProductTechnology.Cooler:
                    return AppResources.label_technology_cooler;
                case ProductTechnology.DiodeLaser:
                    return AppResources.label_technology_diodelaser;
                case ProductTechnology.DiskLaser:
                    return AppResources.label_technology_disklaser;
                case ProductTechnology.FiberLaser:
                    return AppResources.label_technology_fiberlaser;
                case ProductTechnology.PulsedLaser:
                    return AppResources.label_technology_pulsedlaser;
                case ProductTechnology.Welding:
                    return AppResources.label_technology_welding;
                case ProductTechnology.ShortPulsedLaser:
                    return AppResources.label_technology_shortpulsed_laser;
                case ProductTechnology.StorageSystem:
                    return AppResources.label_technology_storagesystem;
                case ProductTechnology.LaserTubeCutting:
                    return AppResources.label_technology_lasertubecutting;
                case ProductTechnology.Electronics:
                    return AppResources.label_technology_electronics;
                default:
                    // Interpolation calls the enum's ToString. An unlisted named member therefore
                    // yields its identifier, such as "Foo". An undefined numeric value such as
                    // (ProductTechnology)99 yields the digits "99".
                    return $"{technology}";
            }
        }
    }
}
