/*
 * Licensing kinds of a product: Free, Demo or Full.
 */
namespace InstInterface
{
    public enum ProductTypeEnum
    {
        Free,
        Demo,
        Full 
    }
}
