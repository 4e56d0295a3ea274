/*
 * Two file kinds: Standard is zero and Zip is one.
 */
namespace TwoDeePSM
{
	public enum EFileType
	{
		Standard,
		Zip,
	}
}
