/*
 * Names the levels a region binding can apply at, numbered 0 to 2 in order.
 */
namespace DaltaNia.Manager
{
    public enum RegionsBindingScope
    {
        City, Region, Country
    }
}
