/*
 * Pairs a 16-bit address with one boolean value as an immutable record.
 */
using Serial_Wizard.UserControls;

namespace Serial_Wizard
{
	public record BitData(ushort address, bool value);
}
