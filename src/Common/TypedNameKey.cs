/*
 * Generic NameKey subclass whose constructor stores the given string as Name.
 */
namespace Common{
public class TypedNameKey<T>:NameKey {
	public TypedNameKey(string name) {
		Name = name;
	}
}

}
