/*
 * Runs an owner of type SELF through State objects: Run enters a first state, each Update lets the
 * current state return a successor, and ChangeState exits the old state before entering the new
 * one.
 */
using UnityEngine;

public class FSM<SELF>
{
    public class State
    {
        public virtual State Enter(SELF self)
        {
            return null;
        }

        public virtual State Update(SELF self)
        {
            return null;
        }

        public virtual void Exit(SELF self)
        {
        }

        public virtual string name()
        {
            throw new System.Exception("Unimplemented");
        }
    }

    private State state;

    public FSM()
    {
    }

    public State runningState {
        get {
            return state;
        }
    }
    public void Run(SELF self, State initialState)
    {
        ChangeState(self, initialState);
    }

    public void Stop()
    {
        state = null;
    }

    public void Update(SELF self)
    {
        if (state == null)
            return;

        State s = this.state.Update(self);
        ChangeState(self, s);
    }

    public void ChangeState(SELF self, State nextState)
    {
        // Null means stay, so the current state is neither exited nor replaced.
        if (nextState == null)
            return;

        if (state != null) {
            state.Exit (self);
        }

        this.state = nextState;
        State s = this.state.Enter(self);

        // Enter may hand off at once, and the returned state is then entered recursively.
        if (s != null)
            ChangeState(self, s);
    }
}
