/*
 * Classifies a device's connection as other, built-in, USB or BTH, numbered from 1.
 */
namespace Brirelor.Core.Internals
{
    internal enum DeviceIFClassification
    {
        Other = 1,
        BuiltIn = 2,
        USB = 3,
        BTH = 4
    }
}
