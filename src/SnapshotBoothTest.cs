/*
 * Test driven from the inspector: ticking MakeSnapshot fills the static text fields of the
 * snapshot layouts, clones the weekly ranking demo and passes it to the booth.
 */
using UnityEngine;

public class SnapshotBoothTest : MonoBehaviour
{
    public SnapshotBooth.SnapshotBooth SB;
    public QuestionSnapshot DemoSnapshot;
    public AchievementSnapshot Demo2;
    public WeeklyRankingSnapshot Demo3;

    void Start()
    {
        var sb = GetComponent<SnapshotBooth.SnapshotBooth>();
    }

    public bool MakeSnapshot;

    private void Update()
    {
        if (!MakeSnapshot)
            return;

        // The flag is cleared at once, so each tick produces a single snapshot rather than one per
        // frame.
        MakeSnapshot = false;

        QuestionSnapshot.Answer1 = "Answer 1!";
        QuestionSnapshot.Answer2 = "Answer 2!!";
        QuestionSnapshot.Answer3 = "Answer 3!!!";
        QuestionSnapshot.Answer4 = "Answer 4!!!!";

        AchievementSnapshot.Title = "asdfasdfasd";
        AchievementSnapshot.Description = "qwerqwerqwer";

        WeeklyRankingSnapshot.Title = "zxcvzxcv";

        GameObject temp = Instantiate(Demo3.gameObject);

        SB.SnapshotIt(temp.GetComponent<SnapshotBooth.ISnapshotable>(), (snapshot) =>
        {
        });
    }
}
