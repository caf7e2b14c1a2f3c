/*
 * Places a product shortcut can target: Desctop or ProgramsMenu.
 */
namespace InstInterface
{
    public enum ShortcutDestinationEnum
    {
        Desctop,
        ProgramsMenu
    }
}
