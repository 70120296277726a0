/*
 * Base for every feature provider; it holds the shared command runner through which each provider
 * sends its commands.
 */
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
	internal abstract class LantelinApiComponentBase : ITurntableApiComponent
	{
		protected readonly LantelinCommandRunner CommandRunner;

		protected LantelinApiComponentBase(LantelinCommandRunner commandRunner)
		{
			CommandRunner = commandRunner;
		}
	}
}
