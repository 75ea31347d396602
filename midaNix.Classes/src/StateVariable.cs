/*
 * A boolean paired with a status: Uninitialized at construction, Updating after willUpdateValue,
 * and Updated after any assignment, even of the same value; reading never changes the status.
 */
namespace midaNix.Classes
{
    class StateVariable
    {
        private bool value_;
        private StateVariableState currentState_;

        public StateVariable()
        {
            currentState_ = StateVariableState.StateVariableStateUninitialized;
            value_ = false;
        }

        public bool value
        {
            get {return this.value_;}
            set {
                this.value_ = value;
                this.currentState_ = StateVariableState.StateVariableStateUpdated;
            }
        }

        public StateVariableState currentState
        {
            get { return this.currentState_;}
        }

        public void willUpdateValue( )
        {
            currentState_ = StateVariableState.StateVariableStateUpdating;
        }
    }
}
