namespace Core {
    /// <summary>
    /// A command that a State runs. E() is true once the command has failed.
    /// </summary>
    public abstract class ComponentBase {
        protected readonly State Owner;
        protected readonly string Name;
        internal bool failed;

        protected ComponentBase(State state, string name) {
            Owner = state;
            Name = name;
        }

        public bool E() {
            return failed;
        }
    }
}
