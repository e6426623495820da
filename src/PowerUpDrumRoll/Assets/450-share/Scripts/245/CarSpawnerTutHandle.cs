/*
 * Tutorial step that sets CarSpawner.Instance.IsEnabled from its own IsEnabled field and completes
 * at once.
 */
using Mimenia.SDK.Tutorial;

public class CarSpawnerTutHandle : TutorialAction
{
	public const string Name = "CB/CarSpawnerStatus";
	public bool IsEnabled = true;
    
	protected override void Begin()
	{
		CarSpawner.Instance.IsEnabled = IsEnabled;
		Complete();
	}
}
