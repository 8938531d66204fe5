namespace de.BrileTia.Core.Diagnostics
{
    /// <summary>
    /// An argument or return value of a traced method; its text is its ToString().
    /// </summary>
    public interface IEnterExitTraceArgument
    {
    }

    /// <summary>
    /// Holds one value and formats it only when the trace line is written.
    /// </summary>
    public sealed class EnterExitTraceArgument<P> : IEnterExitTraceArgument
    {
        private readonly P value;

        public EnterExitTraceArgument(P value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return this.value?.ToString() ?? "{null}";
        }
    }
}
