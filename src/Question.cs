/*
 * Holds one quiz question loaded from a Parse object. A question is either text-based, with
 * question text and one correct plus three wrong answers, or image-based, with an answer, a hint,
 * wrong answers and a picture downloaded by URL. Each loader fills id, answer and index, shuffles
 * the choices with the correct answer placed first so that ShuffleAnswers can record where it
 * lands in answerIndex, and frees any previous picture texture. Text questions set
 * hasFinishedLoading to true at once. Image questions set it only after the picture download
 * succeeds, so a missing URL or a download error leaves it false. GetSprite and GetQuestionText
 * serve their own kind, and log an error and return null for the wrong kind. Unload drops the
 * author picture getter and the texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Parse;
using Random = UnityEngine.Random;

[HideInInspector]
public class Question : MonoBehaviour {
    /// <summary>
    /// These are field names in the Parse object for image questions; the text loader reads its own
    /// keys directly.
    /// </summary>
    public const string fnId = "objectId";
    public const string fnHint = "hint";
    public const string fnIndex = "objectNumber";
    public const string fnPicture = "picture";
    public const string fnAnswer = "word";

    // BinaryImage and Icon name image questions where statistics and snapshots test for them; the
    // aliases come after ImageQuestion so its ToString stays "ImageQuestion".
    public enum QuestionType {ImageQuestion, TextQuestion, BinaryImage = ImageQuestion, Icon = ImageQuestion}
    public QuestionType type;
    public string id { get; private set; }
    public string answer { get; private set; }
    public int index { get; private set; }

    public string hint;

    // Image-based questions use these
    public Texture picture;

    // Text-based questions use these
    public string questionText;
    public string authorName;
    /// <summary>
    /// This is a callback rather than a Sprite, so the picture is read from the loaded data at the
    /// moment it is requested.
    /// </summary>
    public Func<Sprite> getAuthorPicture;
    
    // Answers
    public int answerIndex;

    public bool hasFinishedLoading;

    /// <summary>
    /// Shuffled display order; answerIndex gives the slot holding the correct answer.
    /// </summary>
    public string[] choices;

    public void LoadTextQuestionData(QuestionManager.TextQuestionData data) {
        hasFinishedLoading = false;

        // load the text
        type = QuestionType.TextQuestion;
        id = data.data.ObjectId;
        questionText = data.data.Get<string>("text");
        answer = data.data.Get<string>("correct");
        index = data.data.Get<int>("number");

        List<string> answers = new List<string>();
        // The correct answer must go first, because ShuffleAnswers recognises it by its position 0
        // in the list.
        answers.Add(answer);
        answers.Add(data.data.Get<string>("wrong1"));
        answers.Add(data.data.Get<string>("wrong2"));
        answers.Add(data.data.Get<string>("wrong3"));

        this.choices = this.ShuffleAnswers(answers);

        // Text questions use the answer itself as their hint.
        this.hint = this.answer;

        if( this.picture != null ) {
            Texture temp = this.picture;
            // The field is cleared before the texture is destroyed, so nothing reads a destroyed
            // texture through it.
            this.picture = null;
            Destroy(temp);
        }

        // load author info
        this.authorName = VehicleDatabase.instance.GetNameForUser(data.authorId, data.authorFbId, data.authorName);
        this.getAuthorPicture = () => data.FBPicture; // WARNING: This will keep the parent 'data' since the getter will have a reference until it dies (or is replaced)

        hasFinishedLoading = true;
    }

    public void LoadImageQuestionData(QuestionManager.ImageQuestionData data) {
        hasFinishedLoading = false;

        // load picture
        type = QuestionType.ImageQuestion;
        id = data.data.ObjectId;
        answer = data.data.Get<string>(fnAnswer);
        index = data.data.Get<int>(fnIndex);
        hint = data.hint;

        if( this.picture != null) {
            Destroy(this.picture);
            this.picture = null;
        }

        var choices = data.wrongAnswers.Select(w => w.answerText).ToList();
        // The correct answer is inserted at position 0 for the same reason as in the text loader.
        choices.Insert(0, data.data.Get<string>(fnAnswer));
        this.choices = this.ShuffleAnswers(choices);

        ParseFile file = data.data[fnPicture] as ParseFile;
        // An empty URL makes LoadingPicture stop without setting hasFinishedLoading.
        string url = (file == null) ? string.Empty : file.Url.AbsoluteUri;
        StartCoroutine(LoadingPicture(url));
    }

    private string[] ShuffleAnswers(List<string> answers) {
        int count = answers.Count;
        // This stays -1 until the item that started at position 0 is drawn.
        this.answerIndex = -1;
        string[] output = new string[count];
        for( int i = 0; i < count; i++ ) {
            // Each pass draws one remaining item and removes it, so the output is a permutation
            // and the input list ends up empty. Example with [A,B,C,D], where A is correct:
            // drawing j=2 gives C, leaving [A,B,D]; drawing j=0 gives A, so answerIndex becomes 1.
            // After that, position 0 holds a wrong answer, which is why answerIndex < 0 is
            // checked.
            int j = Random.Range(0, answers.Count);
            output[i] = answers[j];
            if( j == 0 && this.answerIndex < 0 ) answerIndex = i;
            answers.RemoveAt(j);
        }
        return output;
    }

    private IEnumerator LoadingPicture(string url) {
        if(picture == null && !string.IsNullOrEmpty(url)) {
            // Rewrites a path-style storage URL into the bucket-subdomain form before requesting
            // it.
            url = url.Replace("storage.googleapis.com/parse-server-files/", "parse-server-files.storage.googleapis.com/");

            var www = new WWW(url);
            yield return www;

            if(www.error != null) {
                Debug.LogError(www.error);
                yield break;
            }

            // The 1x1 size is only a starting point, because LoadImageIntoTexture resizes the
            // texture to the downloaded image.
            var texture = new Texture2D(1, 1, TextureFormat.RGB24, false);
            www.LoadImageIntoTexture(texture);
            www.Dispose();
            www = null;

            picture = texture;
        }
        else {
            yield break;
        }

        hasFinishedLoading = true;
    }

    public string[] GetAnswers() {
        Debug.Log("Get answers for question: " + this.index + ". Correct answer is: " + this.answerIndex + ", " + this.answer);
        return this.choices;
    }

    public Sprite GetSprite() {
        if(this.type != QuestionType.ImageQuestion) {
            Debug.LogError("There is no sprite for that type of question " + this.type);
            return null;
        }

        if(this.picture == null) {
            // An image question whose download has not finished, or has failed, throws here.
            throw new Exception("Sprite requested, but there is no picture.");
        }

        // Each call creates a new Sprite that covers the whole texture, with its pivot at the
        // centre.
        return Sprite.Create(
            this.picture as Texture2D, 
            new Rect(0, 0, this.picture.width, this.picture.height), 
            Vector2.one * 0.5f);
    }

    public string GetQuestionText() {
        if(this.type != QuestionType.TextQuestion) {
            Debug.LogError("There is no question text for that type of question " + this.type);
            return null;
        }

        if(this.questionText == null) {
            throw new Exception("Question text requested, but there is no question text.");
        }

        return this.questionText;
    }

    public void Unload() {
        this.getAuthorPicture = null;

        if(this.picture != null) {
            Texture temp = this.picture;
            this.picture = null;
            Destroy(temp);
        }
    }
}
