/*
 * Names special handling markings for goods, with Unknown as a catch-all.
 */
namespace DaltaNia.Data
{
    public enum SpecialMarkingTypes
    {
        FragileGoods,
        ProtectFromLight,
        Perishable,
        ProtectFromMoisture,
        HermeticallySealedPacking,
        /// <summary>
        /// Unknown is last (5); a default-initialized value is FragileGoods (0).
        /// </summary>
        Unknown
    }
}
