/*
 * Defines how an estimated output size was obtained: not at all, from the codec, or from the file.
 */
namespace MusicStudio.Interfaces
{
	public enum EstimateType
	{
		NONE,
		CODEC,
		FILE
	}
}
