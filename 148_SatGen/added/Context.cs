/// <summary>
/// Which set of context tabs is shown: the editor's or the running output's.
/// </summary>
internal enum Context
{
    Editor,
    Output
}
