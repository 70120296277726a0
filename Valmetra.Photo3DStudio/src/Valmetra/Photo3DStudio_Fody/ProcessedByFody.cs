/*
 * Internal string constants recording a version string for each named component; the class holds
 * no logic.
 */
namespace Valmetra.Photo3DStudio_Fody
{
    internal class ProcessedByFody
	{
		internal const string FodyVersion = "6.1.1.0";
		internal const string ConfigureAwait = "3.3.1.0";
		internal const string Catel = "4.4.4";
		internal const string ModuleInit = "2.1.0.0";
	}
}
