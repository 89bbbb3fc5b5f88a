namespace Common
{
    public interface INumeric
    {
        /// <summary>
        /// Number is a project type that is not defined among these files.
        /// </summary>
        Number Numeric { get; set; }
    }
}
