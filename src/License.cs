using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace InstInterface
{
    public class License : ILicense
    {
        string name;
        ProductDescription product;
        byte[] content;

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return name;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                name = value;
            }
        }

        public ProductDescription Product
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return product;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                product = value;
            }
        }

        public byte[] Content
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return content;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                content = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public License()
        {
        }
    }
}
