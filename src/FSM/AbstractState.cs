/*
 * Defines a Godot node state whose empty virtual hooks are overridden by subclasses for enter,
 * exit, input and frame updates.
 */
using Godot;

namespace bhss.FSM; 

public abstract partial class AbstractState<T> : Node where T : Node
{
	protected T Owner { get; private set; }
	protected AbstractStateMachine<T> StateMachine { get; private set; }

	/// <summary>
	/// Owner and StateMachine stay null until this runs, so call it before any hook reads them.
	/// </summary>
	public void Initialize(T owner, AbstractStateMachine<T> stateMachine)
	{
		Owner = owner;
		StateMachine = stateMachine;
	}

	public virtual void OnEnter() { }
	public virtual void OnExit() { }
	public virtual void OnInput(InputEvent inputEvent) { }
	public virtual void OnUpdate(double delta) { }
	public virtual void OnPhysicsUpdate(double delta) { }
}
