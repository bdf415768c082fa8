/*
 * Abstract component whose only constructor passes its state and name unchanged to ComponentBase.
 */
namespace Core {
    public abstract class NamedComponentBase : ComponentBase {
        protected NamedComponentBase(State state, string name) : base(state, name) {

        }
    }
}
