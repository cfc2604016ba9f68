/// <summary>
/// Contract for any object that can randomize itself through a single parameterless call.
/// </summary>
public interface IRandomizer {

	void Randomize();
}
