using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace InstInterface
{   /// <summary>
  ///     Product shourtcut.
  /// </summary>
  public class ProductShortcut
  {
    /// <summary>
    ///     Create shurtcut according to specified instruction for specified destinations.
    /// </summary>
    /// <param name="instruction">Product install instruction.</param>
    /// <param name="processor">Product install instruction processor.</param>
    /// <param name="shortcuts">Product shortcuts.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void CreateShortcuts(IProductInstallInstruction instruction, IProductInstallInstructionProcessor processor, List<ProductShortcut> shortcuts)
    {
      // Initializes actions           
      var ca = new InstInterface.InstallerActions.CreateShortcutsAction()
              {
                Product = instruction, 
                Processor = processor,
                ShortcutsForCreate = shortcuts,
              };
      // ca.FileList is read once here, before ca.Do() runs, so ra keeps whatever list object ca
      // exposes at this moment. Registration sees the created files only if ca fills that same
      // list rather than replacing it.
      var ra = new InstInterface.InstallerActions.RegisterFilesAction()
              {
                Product = instruction, 
                Processor = processor,                
                FileList = ca.FileList,
              };               
      // Register action for undo   
      if(ca.Do()) // Creating shortcuts for all destinations            
      {   // If creation was successful, the register files.
        // Registration runs only after every shortcut was created, so it never registers files for
        // a partial set.
        if(!ra.Do()) // Register files
        { 
          // Undo runs even though Do failed, so it must cope with work that was only partly done.
          ra.Undo();
          // Rollback goes in the reverse order of Do: registration first, then the shortcuts it
          // refers to.
          ca.Undo(); // If registration files was unsuccessful - undo previous operations.
        }        
      } else
      {            
        // ra never ran on this path, so only the shortcut creation is rolled back.
        ca.Undo(); // If creation was unsuccessful - undo creation shortcuts
      }
    }
    #region Properties     
    /// <summary>
    ///     Name of the shourtcut.
    /// </summary>
    public string Name { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Path to target.
    /// </summary>
    public string TargetPath { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Location of the icon for shourtcut.
    /// </summary>
    public string IconLocation { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }
    /// <summary>
    ///     Destination of the shourtcut.
    /// </summary>
    public ShortcutDestinationEnum Destination { [MethodImpl(MethodImplOptions.NoInlining)]
    get; [MethodImpl(MethodImplOptions.NoInlining)]
    set; }


    #endregion
    ///<summary>
    ///     Initializes a new instance of the <see cref="ProductShortcut"/> class.
    ///</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ProductShortcut()
    {


    }
  }
}
