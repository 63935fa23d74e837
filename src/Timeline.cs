/*
 * Keeps one record for each turn of the scenario and shows a sliding window of them as spawned UI
 * elements centred on the human player's current turn. Initialize builds every record as a future
 * turn, spawns the elements, subscribes to the human player's turn events and draws the window. On
 * each turn start the previous turn becomes past, taking its stats from History, and the current
 * turn becomes present; the window is then redrawn. Records keep sprite names, which are resolved
 * through the sprite library on each read. Save and Load pass the record array through
 * JsonUtility, and Load re-links each record to this Timeline.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;

public class Timeline : MonoBehaviour, IInitializable, ICustomSavable
{
    /// <summary>
    /// Display state for one turn; Initialize must be called before any Set method or sprite
    /// getter, since they all read through _timeline.
    /// </summary>
    [Serializable]
    public class TurnData
    {
        [Serializable]
        private struct Notice
        {
            public string text;
            public string sprite;
            public int priority;

            /// <summary>
            /// Sorts by ascending priority, with ties broken by case-insensitive text, so priority
            /// 0 comes before 5 and wins in GetEventSprite.
            /// </summary>
            public static int Compare( Notice noticeA, Notice noticeB )
            {
                if ( noticeA.priority < noticeB.priority )
                {
                    return -1;
                }

                if ( noticeA.priority > noticeB.priority )
                {
                    return 1;
                }

                return string.Compare( noticeA.text, noticeB.text, true );
            }
        }

        [SerializeField]
        private Color _backgroundColor;
        [SerializeField]
        private Color _fontColor;
        [SerializeField]
        private string _backgroundSpriteName;
        [SerializeField]
        private string _eventSpriteName;
        [SerializeField]
        private string _heartSpriteName;
        [SerializeField]
        private List<Notice> _notices = new List<Notice>();
        [SerializeField]
        private int _turnNumber;
        [SerializeField]
        private TurnDataStatus _status;
        [SerializeField]
        private int _heartsAndMinds;
        [SerializeField]
        private int _politicalPoints;

        /// <summary>
        /// Not serialized, so it is null after JsonUtility loads a record until Initialize sets it
        /// again.
        /// </summary>
        private Timeline _timeline;

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
        }

        public Color FontColor
        {
            get { return _fontColor; }
        }

        /// <summary>
        /// Looked up by name on each read; an empty name gives null from the library.
        /// </summary>
        public Sprite BackgroundSprite
        {
            get { return _timeline.SpriteLibrary.FindSprite( _backgroundSpriteName ); }
        }

        public Sprite EventSprite
        {
            get { return _timeline.SpriteLibrary.FindSprite( _eventSpriteName ); }
        }

        public Sprite HeartSprite
        {
            get { return _timeline.SpriteLibrary.FindSprite( _heartSpriteName ); }
        }

        public int TurnNumber
        {
            get { return _turnNumber; }
        }

        public bool IsFuture
        {
            get { return _status == TurnDataStatus.Future; }
        }

        public bool IsPresent
        {
            get { return _status == TurnDataStatus.Present; }
        }

        public bool IsPast
        {
            get { return _status == TurnDataStatus.Past; }
        }

        public int HeartsAndMinds
        {
            get { return _heartsAndMinds; }
        }

        public int PoliticalPoints
        {
            get { return _politicalPoints; }
        }

        public void Initialize( Timeline timeline )
        {
            _timeline = timeline;
        }

        /// <summary>
        /// Initialize calls this for every record with turn numbers that start at 1, so the record
        /// at index i holds turn i + 1.
        /// </summary>
        public void SetAsFuture( int turnNumber )
        {
            _status = TurnDataStatus.Future;
            _turnNumber = turnNumber;

            _backgroundColor = _timeline.GetBackgroundColor( _status );
            _fontColor = _timeline.GetFontColor( _status );
            _backgroundSpriteName = _timeline.BackgroundSprite;
            _eventSpriteName = GetEventSprite();
            _heartSpriteName = string.Empty;
        }

        public void SetAsPresent()
        {
            _status = TurnDataStatus.Present;

            _backgroundColor = _timeline.GetBackgroundColor( _status );
            _fontColor = _timeline.GetFontColor( _status );
            _backgroundSpriteName = _timeline.BackgroundSprite;
            _eventSpriteName = GetEventSprite();
            _heartSpriteName = string.Empty;
        }

        /// <summary>
        /// Takes the turn's final stats from History when one exists; otherwise it keeps the stored
        /// values, which are zero for fresh records. The background becomes the allegiance flag for
        /// that hearts-and-minds value, and an event icon appears only for negative political
        /// points.
        /// </summary>
        public void SetAsPast()
        {
            _status = TurnDataStatus.Past;

            if ( History.HasInstance )
            {
                _heartsAndMinds = History.Instance.GetHeartsAndMindsAverage( _turnNumber );
                _politicalPoints = History.Instance.GetPoliticalPoints( _turnNumber );
            }

            _backgroundColor = _timeline.GetBackgroundColor( _status );
            _fontColor = _timeline.GetFontColor( _status );
            _backgroundSpriteName = _timeline.GetAllegianceFlagSprite( HeartsAndMinds );
            _eventSpriteName = GetPoliticalPointsSprite( _timeline );
            // Reads the previous turn's record, whose HeartsAndMinds is set only after that turn
            // has itself been marked past.
            _heartSpriteName = GetHeartsAndMindsSprite();
        }

        /// <summary>
        /// The sprite must not be null, because its name is read to store the notice.
        /// </summary>
        public void AddNotice( string text, Sprite sprite, int priority )
        {
            _notices.Add( new Notice {text = text, sprite = sprite.name, priority = priority} );
            _notices.Sort( Notice.Compare );

            // Past turns keep their icon based on stats, so notices do not replace it.
            if ( IsFuture || IsPresent )
            {
                _eventSpriteName = GetEventSprite();
            }
        }

        /// <summary>
        /// Returns the sprite name of the first notice in sorted order that has one, or empty when
        /// there are no notices, which the library turns into no sprite.
        /// </summary>
        private string GetEventSprite()
        {
            for ( var n = 0; n < _notices.Count; n++ )
            {
                var sprite = _notices[n].sprite;
                if ( sprite != null )
                {
                    return sprite;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Compares with the previous turn: previous 40 and current 55 gives the gain icon, and
        /// equal values give the equal icon. Turn 1 has no previous turn, so null hides the heart
        /// image.
        /// </summary>
        private string GetHeartsAndMindsSprite()
        {
            if ( _turnNumber > 1 )
            {
                var heartsAndMindsLastTurn = _timeline.GetTurnData( _turnNumber - 1 ).HeartsAndMinds;
                if ( heartsAndMindsLastTurn < HeartsAndMinds )
                {
                    return UIManager.Instance.IconManager.GetHeartsAndMindsGainIcon().name;
                }

                if ( heartsAndMindsLastTurn > HeartsAndMinds )
                {
                    return UIManager.Instance.IconManager.GetHeartsAndMindsLossIcon().name;
                }

                return UIManager.Instance.IconManager.GetHeartsAndMindsEqualIcon().name;
            }

            return null;
        }

        /// <summary>
        /// Only a negative political-point total gives an icon; null makes FindSprite return null,
        /// which hides the event image.
        /// </summary>
        private string GetPoliticalPointsSprite( Timeline timeline )
        {
            if ( PoliticalPoints < 0 )
            {
                return timeline.NegativePoliticalPointsSprite;
            }

            return null;
        }

        /// <summary>
        /// Adds lines after the heading the caller already wrote: past turns list their
        /// hearts-and-minds and political-point totals, and future turns list each notice text in
        /// sorted order. Present turns add nothing.
        /// </summary>
        public void GetNoticeText( StringBuilder builder )
        {
            if ( IsPast )
            {
                builder.AppendLine();
                builder.Append( "@ " );
                builder.Append( _heartsAndMinds );
                builder.AppendLine();
                builder.Append( "$ " );
                builder.Append( _politicalPoints );
            }

            if ( IsFuture )
            {
                for ( var i = 0; i < _notices.Count; i++ )
                {
                    builder.AppendLine();
                    builder.Append( _notices[i].text );
                }
            }
        }
    }

    /// <summary>
    /// The numeric values index _backgroundColor and _fontColor, so the order must match those
    /// inspector arrays.
    /// </summary>
    public enum TurnDataStatus
    {
        Future,
        Present,
        Past
    }

    /// <summary>
    /// JsonUtility does not serialize a bare array at the top level, so the records are carried in
    /// this object's list.
    /// </summary>
    public class TimelineSave
    {
        public List<TurnData> data;

        public TimelineSave(TurnData[] data)
        {
            this.data = new List<TurnData>( data );
        }
    }

    [SerializeField]
    private RectTransform _elementContainer;
    [SerializeField]
    private TimelineElement _elementPrefab;
    /// <summary>
    /// Number of visible slots; UpdateElements starts the window half this count before the current
    /// turn.
    /// </summary>
    [SerializeField, MinValue( 1.0f )]
    private int _elementCount;
    [SerializeField, EnumIndexed( typeof( TurnDataStatus ) ), UnityEngine.Tooltip( "The color of the element background." )]
    private Color[] _backgroundColor;
    [SerializeField, EnumIndexed( typeof( TurnDataStatus ) ), UnityEngine.Tooltip( "The color of the element font." )]
    private Color[] _fontColor;
    /// <summary>
    /// Indexed by the ArmyType value that GetAllegiance returns.
    /// </summary>
    [SerializeField, EnumIndexed( typeof( ArmyType ) ), UnityEngine.Tooltip( "The flag icons for each army." )]
    private Sprite[] _allegianceFlags;
    [SerializeField]
    private Sprite _backgroundSprite;
    [SerializeField, FormerlySerializedAs( "_NegativePoliticalPointsSprite" )]
    private Sprite _negativePoliticalPointsSprite;

    [SerializeField]
    private TimelineSpriteLibrary _timelineSpriteLibrary;

    private TimelineElement[] _elements;
    /// <summary>
    /// Holds MaxTurns + 1 records; the record for turn t is at index t - 1.
    /// </summary>
    private TurnData[] _turnData;

    private RectTransform ElementContainer
    {
        get { return _elementContainer; }
    }

    private TimelineElement ElementPrefab
    {
        get { return _elementPrefab; }
    }

    private int ElementCount
    {
        get { return _elementCount; }
    }

    private string BackgroundSprite
    {
        get { return _backgroundSprite.name; }
    }

    private string NegativePoliticalPointsSprite
    {
        get { return _negativePoliticalPointsSprite.name; }
    }

    public TimelineSpriteLibrary SpriteLibrary
    {
        get { return _timelineSpriteLibrary; }
    }

    public string SaveClassName
    {
        get { return this.GetType().Name; }
    }

    /// <summary>
    /// Initialization is left to the Initializer in InitializerOrder.Timeline order, because
    /// Initialize reads Scenario and PlayerManager.
    /// </summary>
    private void Awake()
    {
        Initializer.Register( this, InitializerOrder.Timeline );
    }

    /// <summary>
    /// Must run before AddNotice, GetTurnData, OnTurnStart or Load, because they use _turnData or
    /// _elements.
    /// </summary>
    public void Initialize()
    {
        // There is one record more than MaxTurns: MaxTurns 20 gives 21 records for turns 1 to 21.
        _turnData = new TurnData[Scenario.Instance.MaxTurns + 1];
        for ( var i = 0; i < _turnData.Length; i++ )
        {
            _turnData[i] = new TurnData();
            _turnData[i].Initialize( this );
            _turnData[i].SetAsFuture( i + 1 );
        }

        _elements = new TimelineElement[_elementCount];
        for ( var i = 0; i < _elements.Length; i++ )
        {
            _elements[i] = SpawnElement();
        }

        var human = PlayerManager.Instance.HumanPlayer;
        human.onTurnStart.AddListener( OnTurnStart );
        human.onTurnEnd.AddListener( OnTurnEnd );

        UpdateElements();
    }

    public void AddNotice( int turn, string text, Sprite sprite, int priority )
    {
        // Accepts only turns from 1 to Length - 1, so with 21 records turns 1 to 20 can take
        // notices and the last record never does.
        if ( turn < 1 || turn >= _turnData.Length )
        {
            return;
        }

        _turnData[turn - 1].AddNotice( text, sprite, priority );

        UpdateElements();
    }

    public string GetAllegianceFlagSprite( int heartsAndMinds )
    {
        // The allegiance enum value picks the flag; an empty slot gives an empty name, which
        // resolves to no sprite.
        var sprite = _allegianceFlags[(int)A11NeutralPlayer.Instance.GetAllegiance( heartsAndMinds )];
        return sprite == null ? string.Empty : sprite.name;
    }

    public Color GetBackgroundColor( TurnDataStatus status )
    {
        return _backgroundColor[(int)status];
    }

    public Color GetFontColor( TurnDataStatus status )
    {
        return _fontColor[(int)status];
    }

    /// <summary>
    /// Turn numbers start at 1; turn 0 would read index -1 and throw.
    /// </summary>
    public TurnData GetTurnData( int turnNumber )
    {
        return _turnData[turnNumber - 1];
    }

    private void OnDestroy()
    {
        // Unsubscribes only while a PlayerManager still exists.
        if ( PlayerManager.HasInstance )
        {
            var human = PlayerManager.Instance.HumanPlayer;
            human.onTurnStart.RemoveListener( OnTurnStart );
            human.onTurnEnd.RemoveListener( OnTurnEnd );
        }
    }

    /// <summary>
    /// CompletedTurns is used as the index of the present turn: with 3 completed turns, index 2
    /// (turn 3) becomes past and index 3 (turn 4) becomes present. Nothing changes once every
    /// record has been passed.
    /// </summary>
    private void OnTurnStart()
    {
        var completedTurns = PlayerManager.Instance.HumanPlayer.CompletedTurns;
        if ( completedTurns >= _turnData.Length )
        {
            return;
        }

        if ( completedTurns > 0 )
        {
            _turnData[completedTurns - 1].SetAsPast();
        }

        _turnData[completedTurns].SetAsPresent();

        UpdateElements();
    }

    private void OnTurnEnd()
    {
    }

    /// <summary>
    /// After parenting, the local transform is reset so the element sits at the container's origin
    /// with unit scale; it starts cleared.
    /// </summary>
    private TimelineElement SpawnElement()
    {
        var element = Instantiate( _elementPrefab );
        element.transform.SetParent( _elementContainer );
        element.transform.localPosition = Vector3.zero;
        element.transform.localRotation = Quaternion.identity;
        element.transform.localScale = Vector3.one;
        element.Clear();
        return element;
    }

    /// <summary>
    /// The window starts half the element count before the current turn: CurrentTurn 10 with 7
    /// elements gives start 10 - 3 = 7, so the slots show turns 7 to 13. Turns outside 1 to Length
    /// - 1 clear their slot.
    /// </summary>
    private void UpdateElements()
    {
        var start = PlayerManager.Instance.HumanPlayer.CurrentTurn - _elementCount / 2;

        for ( var i = 0; i < _elements.Length; i++ )
        {
            var turnNumber = i + start;
            if ( turnNumber > 0 && turnNumber < _turnData.Length )
            {
                _elements[i].Populate( _turnData[turnNumber - 1] );
            }
            else
            {
                _elements[i].Clear();
            }
        }
    }

    public string Save()
    {
        // Only the records are saved; the elements are redrawn from them.
        return JsonUtility.ToJson( new TimelineSave( _turnData ) );
    }

    public void Load( SaveData saveData )
    {
        var save = JsonUtility.FromJson<TimelineSave>(saveData.customData);

        // Replaces the records entirely, so the array length comes from the save and not from the
        // scenario.
        _turnData = save.data.ToArray();

        // Sets the back reference again, because it is not part of the saved data.
        foreach(var t in _turnData)
        {
            t.Initialize( this );
        }

        UpdateElements();
    }

    private string ToString( UnityEngine.Object obj )
    {
        return obj == null ? "NULL" : obj.ToString();
    }
}
