/*
 * Profile kinds Raw, Ai, User and Garrotia, numbered in that order from zero.
 */
namespace IxleNor.Core.Profiles
{
	public enum ProfileType
	{
		Raw,
		Ai,
		User,
		Garrotia
	}
}
