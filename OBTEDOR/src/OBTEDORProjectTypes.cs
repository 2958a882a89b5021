/// <summary>
/// Where a project lives: a local project (an ID with dashes) or a published world.
/// </summary>
public enum ProjectWorldType { LocalProject, PublishedWorld }

/// <summary>
/// Stored as an int in meta.json under "complete".
/// </summary>
public enum OBTEDORProjectCompletionState { }

/// <summary>
/// Told when OBTEDORProject.SaveProjectInBackground and the images after it are done.
/// </summary>
public interface OBTEDORProjectBackgroundSave {
    void didFinishSave(bool successful);
}
