/// <summary>
/// Single-bit flags for input schemes, plus an interface for objects that take and release Rewired
/// player input.
/// </summary>
public enum ControlScheme {
	Xbox		= 1 << 0,
	PS			= 1 << 1,
	Keyboard	= 1 << 2,
	Touch		= 1 << 3,
	SiriRemote	= 1 << 4
}

public interface IControllable {

	void ReceiveInput(Rewired.Player rewiredPlayer);
	void ReleaseInput();
}
