/// <summary>
/// Contract for anything that yields a named score and its kind.
/// </summary>
public abstract class Gradeable
{
	public enum GradeType
	{
		graded,
		count,
		boolean
	}

	public abstract float Evaluate();

	public abstract string GetName();

	public abstract Gradeable.GradeType GetGradeType();

	protected Gradeable()
	{
	}
}
