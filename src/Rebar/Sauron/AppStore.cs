/*
 * The app stores this framework tells apart; Apple, first, is the default value.
 */
namespace Rebar.Sauron
{
	public enum AppStore
	{
		Apple,
		Google,
		Amazon,
		Fuhu,
		Generic,
	}
}
