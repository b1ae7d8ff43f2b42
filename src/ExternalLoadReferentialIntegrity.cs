/*
 * Declares a delegate that takes a file data reference and returns a bool.
 */
namespace Melmedex.ExternalLoad.GUI
{
    using Melmedex.Core.DataModel;

    public delegate bool DelegateAllowDisplay(DataReference drFileDataProperty);
}
