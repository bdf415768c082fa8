/*
 * Holds a single public string name, which subclasses such as TypedNameKey set.
 */
namespace Common{


public class NameKey {
	public string Name;
}

}
