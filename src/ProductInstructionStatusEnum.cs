/*
 * Status values that tell whether an instruction is disabled, installs, updates or uninstalls.
 */
using InstInterface.Requirements;
using InstResources;

namespace InstInterface
{
    public enum ProductInstructionStatusEnum
    {
        Disabled,
        Install,
        Update,
        Uninstall
    }

}
