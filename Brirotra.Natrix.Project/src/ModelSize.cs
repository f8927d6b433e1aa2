namespace Brirotra.Natrix.Project
{
    /// <summary>
    /// Model size choice of Small, Medium or Large, defaulting to Small.
    /// </summary>
    public enum ModelSize
    {
        Small, Medium, Large
    }
}
