/*
 * Describes a license by its name, the product it belongs to and its raw byte content.
 */
using System;

namespace InstInterface
{
    public interface ILicense
    {
        String Name { set; get; }

        ProductDescription Product { set; get; }

        byte[] Content { set; get; }
    }
}
