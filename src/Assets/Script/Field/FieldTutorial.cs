/*
 * Runs the tutorial field: Init sets up the main dog and calls Post itself, which sends the dog
 * walking toward the tutorial finish point. ArrivalPoint then stops the dog and shows a finish
 * speech for three seconds, after which FinishedSpeech walks it out, blocks touches and loads the
 * wagon scene.
 */
using UnityEngine;

public class FieldTutorial : Field {

	public override void Init(Manager m)
	{
        base.Init(m);

        Manager.Resume();

        // The manager's own main dog is hidden, and this field's dog ignores touches.
        m.main_dog.SetEnabled(false);
        main_dog.touch.SetEnabled(false);
        main_dog.SetManager(this);
        main_dog.FieldCookingMask();
        main_dog.SetGraphics();

        Sound.PlayBgm(Sound.BgmType.Field_0, true);
        Sound.SetBgmNormal();

        // Post is called here directly, after the graphics and sound are set.
        Post();

        Sound.PlaySe(Sound.SeType.FieldOpen);
    }
	protected override void Post()
	{
        main_dog.SetTerritory(GetDefaultTerritory());
        main_dog.SetPurposePos(Target.Purpose.AnonymousEnter, Route.SpecificID.None);
        main_dog.SetPurpose(Target.Purpose.TutorialFinished, Route.SpecificID.None, false);
    }

    public override Territory GetDefaultTerritory()
    {
        return GetTerritory(Territory.Type.Background);
    }

    protected override void CompletedOpen(bool first_time)
    {
    }

    private void Update()
    {
		FieldUpdate();
    }

    /// <summary>
    /// Stops the dog in a Stay_3 pose facing down and plays the completion sound; the speech
    /// callback continues with the exit.
    /// </summary>
    public void ArrivalPoint()
    {
        main_dog.SetExpireTime(-1.0f);
        main_dog.SetState(Character.State.Stay);
        main_dog.SetPose(CharacterParts.Pose.Stay_3);
        main_dog.SetDir(Character.Dir.Down);
        main_dog.SetGraphics();
        Sound.PlaySe(Sound.SeType.Mission_Complete);
        
        main_dog.SetDesignedSpeech(Speech.TextPattern.TUTORIAL_FINISHED, 3.0f, delegate (Speech speech)
        {
            FinishedSpeech(speech);
        });
    }

    void FinishedSpeech(Speech speech)
    {
        main_dog.SetPurpose(Target.Purpose.AnonymousExit, Route.SpecificID.None);
        m.tm.SetMode(TouchManager.Ignore);
        // Loads the wagon scene for the current area after a 3 second delay, with touches already
        // ignored.
        Loading.Next(Loading.Scene.Wagon, (int)m.area, 3.0f);
        Loading.SetTrigger(data);
    }
}
