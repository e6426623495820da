/*
 * Tutorial step that switches the citizen spawner on or off, then completes at once.
 */
using Mimenia.SDK.Tutorial;

public class CitizenSpawnerTutHandle : TutorialAction {
	public const string Name = "CB/CitizenSpawnerStatus";

	public bool IsEnabled = true;

	protected override void Begin() {
		CitizenSpawner.Instance.IsEnabled = IsEnabled;
		Complete();
	}
}
