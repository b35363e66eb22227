using Melmevo.SatGen.Core;

/// <summary>
/// A scenario's script as the script editor lists it: the script's number, title and text, with
/// the editor's selection and modification flags. Text and title are written through to the script.
/// </summary>
internal class ScriptItem : Melmevo.Utilities.Win.BasePropertyChanged
{
    private readonly Script script;
    private bool isSelected;
    private bool isModifying;

    public ScriptItem(Script script)
    {
        this.script = script;
    }

    public long ScriptNum => this.script.ScriptNum;

    public string Title
    {
        get => this.script.Title;
        set
        {
            if (value == this.script.Title)
            {
                return;
            }

            this.script.Title = value;
            this.OnPropertyChanged();
        }
    }

    public string Contents
    {
        get => this.script.Contents;
        set
        {
            if (value == this.script.Contents)
            {
                return;
            }

            this.script.Contents = value;
            this.OnPropertyChanged();
        }
    }

    public bool IsSelected
    {
        get => this.isSelected;
        set
        {
            if (value == this.isSelected)
            {
                return;
            }

            this.isSelected = value;
            this.OnPropertyChanged();
        }
    }

    public bool IsModifying
    {
        get => this.isModifying;
        set
        {
            if (value == this.isModifying)
            {
                return;
            }

            this.isModifying = value;
            this.OnPropertyChanged();
        }
    }
}
