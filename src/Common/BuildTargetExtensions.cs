/*
 * Adds a linear-scan Contains check, comparing with ==, for arrays of build targets.
 */
namespace Common{
public static class BuildTargetExtensions {
	public static bool Contains(this MagicBuildTarget[] targets,MagicBuildTarget target) {
		foreach (var item in targets) {
			if (item==target) return true;
		}
		return false;
	}
}

}
