/*
 * Concrete Defence that adds nothing, leaving every stat at the base defaults.
 */
namespace Combat
{
	public class DefaultDefence : Defence
	{
		public DefaultDefence() {
		}
	}
}
