/*
 * Drives a bare state machine subclass with probe states that count their enters and exits,
 * checking the stack behaviour of Push, Pop and Clear and what Signal_StateChanged reports.
 */
using bhss.FSM;

namespace bhss.Tests;

public class StateMachineTests
{
    private class Machine : AbstractStateMachine<Node3D>
    {
    }

    private class Probe : AbstractState<Node3D>
    {
        public int Enters;
        public int Exits;

        public override void OnEnter() => Enters++;

        public override void OnExit() => Exits++;
    }

    [Fact]
    public void PushPopAndClearEnterAndExitStatesAndSignalTheChange()
    {
        var owner = Startup.Boot().Root.Child("owner", new Node3D());
        var fsm = owner.Child("fsm", new Machine());
        var changes = new List<GodotObject>();
        fsm.Connect(Machine.SignalName.Signal_StateChanged, Callable.From<GodotObject>(changes.Add));
        Probe first = new(), second = new();
        fsm.Push(first);
        fsm.Push(second);
        Assert.Same(second, fsm.GetCurrentState());
        // Pushing the second state exits the first, once, before the second is entered.
        Assert.Equal((1, 1), (first.Enters, first.Exits));
        fsm.Pop();
        Assert.Same(first, fsm.GetCurrentState());
        // Pop exits the second state and enters the first again, so the first has now been entered
        // twice.
        Assert.Equal((2, 1), (first.Enters, second.Exits));
        // The signal passes the new current state after each push and pop.
        Assert.Equal(new GodotObject[] { first, second, first }, changes);
        fsm.Clear();
        Assert.Null(fsm.GetCurrentState());
        fsm.Pop();
        // After Clear there is no current state, and by the end the first state has exited twice
        // in all.
        Assert.Equal(2, first.Exits);
    }
}
