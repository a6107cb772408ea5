/*
 * Maps spoken drill phrases to GeneralInput methods and listens for them with a Windows keyword
 * recognizer. Awake fills the phrase table, gives its keys to the recognizer as the whole
 * vocabulary, and starts it. Each recognized phrase first sets a numeric parameter from its
 * opening word, then runs that phrase's action, so variants sharing one action are told apart.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Windows.Speech;

public class voice_recognition : MonoBehaviour
{
    /// <summary>
    /// Awake binds each action to this instance, so it must be assigned in the Inspector. Replacing
    /// it later doesn't retarget the stored actions.
    /// </summary>
    [SerializeField] private GeneralInput input;
    
	/// <summary>
	/// Keys must be unique: Add throws on a duplicate, and Awake would stop before the recognizer
	/// starts.
	/// </summary>
	private Dictionary<string, System.Action> keywordActions = new Dictionary<string, System.Action>(); 
	private KeywordRecognizer keywordRecognizer;

	void Awake()
	{
		
		keywordActions.Add("make ready", input.make_ready);
		keywordActions.Add("may credit", input.make_ready);
		keywordActions.Add("may creday", input.make_ready);
		keywordActions.Add("make red ay", input.make_ready);
		
		keywordActions.Add("present", input.present);
		
		keywordActions.Add("fire", input.fire);
		keywordActions.Add("faia", input.fire);
		keywordActions.Add("fa", input.fire);
		
		// All nine company phrases call one method; the company number reaches it through
		// setParam.
		keywordActions.Add("first company on my command", input.addressCompany);
		keywordActions.Add("second company on my command", input.addressCompany);
		keywordActions.Add("third company on my command", input.addressCompany);
		keywordActions.Add("first company take care", input.addressCompany);
		keywordActions.Add("second company take care", input.addressCompany);
		keywordActions.Add("third company take care", input.addressCompany);
		keywordActions.Add("first company", input.addressCompany);
		keywordActions.Add("second company", input.addressCompany);
		keywordActions.Add("third company", input.addressCompany);
		
		keywordActions.Add("forward quick march", input.forward_march);
		keywordActions.Add("to the front quick march", input.forward_march);
		
		keywordActions.Add("halt", input.halt);
		keywordActions.Add("hold", input.halt);
		
		keywordActions.Add("fix", input.fix);
		keywordActions.Add("bayonets", input.bayonets);
		
		keywordActions.Add("fix bayonets", input.fix_bayonets);
		keywordActions.Add("fix your bayonets", input.fix_bayonets);
		keywordActions.Add("unfix bayonets", input.unfix_bayonets);
		keywordActions.Add("unfix your bayonets", input.unfix_bayonets);
		keywordActions.Add("charge bayonets", input.charge_bayonets);
		keywordActions.Add("charge your bayonets", input.charge_bayonets);
		keywordActions.Add("charge", input.charge);
		
		keywordActions.Add("shoulder arms", input.shoulder_arms);
		keywordActions.Add("shoulder your arms", input.shoulder_arms);
		
		// Direction comes from the first word: "left" sets 1, while "right" leaves the default 0.
		keywordActions.Add("left wheel", input.wheel);
		keywordActions.Add("right wheel", input.wheel);
		keywordActions.Add("left wheel march", input.wheel);
		keywordActions.Add("right wheel march", input.wheel);
		
		keywordActions.Add("march", input.march);
		keywordActions.Add("quick march", input.march);
		
		keywordActions.Add("forward", input.forward);
		
		keywordActions.Add("reload", input.reload);
		keywordActions.Add("reload arms", input.reload);

		keywordActions.Add("form up", input.formUp);
		keywordActions.Add("formation", input.formUp);
		keywordActions.Add("fallback", input.fallback);
		keywordActions.Add("fall back", input.fallback);
		keywordActions.Add("foll back", input.fallback);
		keywordActions.Add("eyes left", input.turnLeft);
		keywordActions.Add("turn left", input.turnLeft);
		keywordActions.Add("eyes right", input.turnRight);
		keywordActions.Add("turn right", input.turnRight);
		
		keywordActions.Add("form line", input.formLine);
		keywordActions.Add("form column", input.formColumn);
		// ConfidenceLevel.Low lets matches through even when the recognizer rates them as low
		// confidence.
		keywordRecognizer = new KeywordRecognizer(keywordActions.Keys.ToArray(), ConfidenceLevel.Low);
		keywordRecognizer.OnPhraseRecognized += OnKeywordsRecognized;
		
		keywordRecognizer.Start();
        Debug.Log("ready");
	}

	void OnDestroy()
	{
		keywordRecognizer.Stop();
		keywordRecognizer.Dispose();
	}

	private void OnKeywordsRecognized(PhraseRecognizedEventArgs args)
	{
		Debug.Log(args.text);
		string prefix = args.text.Split(' ')[0];
		// Reset each time so a parameter never carries over between phrases. "third company take
		// care" sets 3, "left wheel march" sets 1, and "right wheel" and "eyes left" stay 0.
		input.setParam(0);
		if (prefix.Equals("first") || prefix.Equals("left"))
			input.setParam(1);
		else if (prefix.Equals("second"))
			input.setParam(2);
		else if (prefix.Equals("third"))
			input.setParam(3);
		
		// args.text is one of the registered keys, so the lookup finds its action. The action runs
		// after setParam and sees the new value.
		keywordActions[args.text].Invoke();
	}
}
