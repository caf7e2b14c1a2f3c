using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace InstInterface
{
  /// <summary>
  ///     Product description. This clsss contains information about target product.
  /// </summary>
  [Serializable]
  public class ProductDescription
  {
    #region Properties     
    /// <summary>
    ///     Name of the manufacturer.
    /// </summary>
    public string Manufacturer { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Name of the product.
    /// </summary>
    public string Name { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Type ID of the product.
    /// </summary>
    public string TypeID { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Icon of the product.
    /// </summary>
    public Image Icon { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Name of uninstall icon.
    /// </summary>
    public string UninstallIconName { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Product version.
    /// </summary>
    public string Version { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Build date.
    /// </summary>
    public DateTime BuildDate { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Type of the product.
    /// </summary>
    public ProductTypeEnum ProductType { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Flag, for check that product is online.
    /// </summary>
    public bool IsOnline { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Product locale.
    /// </summary>
    public string Locale { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Help link.
    /// </summary>
    public string HelpLink { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     URL link to company info about.
    /// </summary>
    public string URLInfoAbout { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     URL link to product update information.
    /// </summary>
    public string URLUpdateInfo { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Product installation directory.
    /// </summary>
    public string InstallDir { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Registry path.
    /// </summary>
    public string RegistryPath { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///    Use old style installation. Used in some products instaed of the UninstallString filling.
    /// </summary>
    public bool OldInstallStyle { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Product installation size. Input at Kb.
    /// </summary>
    public long ProductSize { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    #endregion

    #region Virtual and Mandatory Methods     
    ///<summary>
    ///     Gets <see cref="String"/>, that represents the current product by name, locale and version.
    ///</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string ToString()
    {
      // Only a null Locale is replaced with "None"; a null Name or Version is formatted as empty
      // text rather than throwing. For example, Name "Editor", Locale "en-US" and Version "2.1"
      // give "Product | Editor en-US v. 2.1", and the same product with no locale gives "Product |
      // Editor None v. 2.1". Because this is the text a product shows wherever it is printed or
      // listed, keep the "Product |" prefix and the field order stable if anything parses or
      // matches it.
      return string.Format("Product | {0} {1} v. {2}", Name, Locale??"None", Version);
    }
    #region Constructor     

    ///<summary>
    ///     Initializes a new instance of the <see cref="ProductDescription"/> class.
    ///</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ProductDescription()
    {

    }
    #endregion
    #endregion
  }
}
