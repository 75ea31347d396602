using System;

namespace alvoLin
{
    [Serializable()]
    public class StateVariable
    {
        public StateVariable()  {
            currentState_ = StateVariableState.StateVariableStateUninitialized;
            value_ = false;
        }

        public bool value {
            get { return value_; }
            set { 
                value_ = value;
                currentState_ = StateVariableState.StateVariableStateUpdated;
            }
        }

        public StateVariableState currentState {
            get { return currentState_; }
        }
        
        public void willUpdateValue() {
            currentState_ = StateVariableState.StateVariableStateUpdating;
        }

        private bool		    value_;
        private StateVariableState currentState_;
    }
}
