/*
 * Runs a stack-based state machine for its parent node: the active state gets Godot's per-frame,
 * physics and input callbacks. Push suspends the current state onto a stack. Pop resumes the state
 * below it. Each switch emits Signal_StateChanged.
 */
using System.Collections.Generic;
using Godot;

namespace bhss.FSM;

public abstract partial class AbstractStateMachine<T>: Node where T : Node
{
    private T _owner;
    private StateNode<T> _currentStateNode;
    private readonly Stack<StateNode<T>> _stateStack = new();
    [Signal]
    public delegate void Signal_StateChangedEventHandler(AbstractState<T> newState);

    public override void _Ready()
    {
        // Push called before _Ready passes a null owner to Initialize.
        _owner = GetParent<T>();
    }
    public override void _Process(double delta)
    {
        _currentStateNode?.State.OnUpdate(delta);
    }
    public override void _PhysicsProcess(double delta)
    {
        _currentStateNode?.State.OnPhysicsUpdate(delta);
    }
    public override void _Input(InputEvent @event)
    {
        _currentStateNode?.State.OnInput(@event);
    }
    public void Push(AbstractState<T> state)
    {
        AddChild(state);
        state.Initialize(_owner, this);
        // The old state gets OnExit before it is stacked, so each state has only one active period
        // at a time.
        if (_currentStateNode != null)
        {
            _currentStateNode.State.OnExit();
            _stateStack.Push(_currentStateNode);
        }
        _currentStateNode = new StateNode<T>(state);
        _currentStateNode.State.OnEnter();
        
        EmitSignal(SignalName.Signal_StateChanged, state);
    }

    public void Pop()
    {
        if (_currentStateNode == null)
        {
            GD.PrintErr("Attempting to pop state when no state is active!");
            return;
        }
        _currentStateNode.State.OnExit();
        // Popping the last state leaves no active state and emits no signal.
        if(_stateStack.Count > 0)
        {
            _currentStateNode = _stateStack.Pop();
            // A resumed state gets OnEnter again, as if newly entered.
            _currentStateNode.State.OnEnter();
            EmitSignal(SignalName.Signal_StateChanged, _currentStateNode.State);
        }
        else
            _currentStateNode = null;
    }
    internal void Clear()
    {
        // With two states stacked, the top exits, the lower re-enters, then exits.
        while(_currentStateNode != null)
            Pop();
    }
    public AbstractState<T> GetCurrentState()
    {
        return _currentStateNode?.State;
    }
    
}
public class StateNode<T> where T : Node
{
    internal readonly AbstractState<T> State;

    public StateNode(AbstractState<T> s)
    {
        State = s;
    }

    public override string ToString()
    {
        return State.ToString();
    }
}
