// Selecting and ordering with the mouse through PlayerInput and with the action bar's keys, the drone recon ability.
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SelectionTests : GameTest
    {
        [Fact]
        public void ClickingACellMovesTheSelectedPlatoonAndClickingAUnitSelectsIt()
        {
            TurnTests.StartSkirmish("7");
            InputLines.Perform("key Period");
            Unit platoon = SelectionManager.Instance.SelectedUnit;
            Assert.NotNull(platoon);
            Assert.Equal(new HexCoordinate(-32, 45, -13), platoon.Cell.Coordinate);
            Cell target = CellManager.Instance.GetCellAtPosition(new HexCoordinate(-30, 43, -13));
            PlayerLoop.RunFrame();
            Assert.Equal(CellMarkerType.Target, GameCamera.Instance.HighlightWorld.Markers[target]); // the move marks the cells it reaches

            MouseClick(target.Position);
            InputLines.Perform("wait 300");
            Assert.Equal(target, platoon.Cell);

            InputLines.Perform("click right");
            PlayerLoop.RunFrame();
            Assert.Null(SelectionManager.Instance.SelectedObject);
            MouseClick(platoon.transform.position);
            Assert.Same(platoon, SelectionManager.Instance.SelectedUnit);

            // Two units sharing the cell (one on the ground, one in the air): a picker lists both.
            Unit helicopter = OrderTests.Spawn(Prefabs.UsUnits[UnitType.MediumLiftHelicopter], platoon.Cell);
            InputLines.Perform("click right");
            PlayerLoop.RunFrame();
            MouseClick(platoon.transform.position);
            PlayerLoop.RunFrame();
            ObjectPickerDialog picker = UIManager.Instance.ObjectPickerDialog;
            Assert.True(picker.IsShowing);
            ObjectPickerButton[] buttons = picker.GetComponentsInChildren<ObjectPickerButton>();
            Assert.Equal(2, buttons.Length);
            buttons.First(b => b.Get("_selectableObject") == (object)helicopter.SelectableObject).Button.onClick.Invoke();
            PlayerLoop.RunFrame();
            Assert.Same(helicopter, SelectionManager.Instance.SelectedUnit);
            Assert.False(picker.IsShowing);
        }

        [Fact]
        public void ActionBarKeysEndAtTheTenthSlotAndBackspaceReturnsToHeadquarters()
        {
            TurnTests.StartSkirmish("7");
            Unit mrap = Play.Units("MRAP")[0];
            SelectionManager.Instance.SelectObject(mrap.SelectableObject);
            PlayerLoop.RunFrame();
            InputLines.Perform("key Escape"); // its eleventh order (deliver aid) has no key
            Assert.IsType<MoveAction>(SelectionManager.Instance.SelectedUnitAction);

            Unit platoon = OrderTests.Spawn(Prefabs.UsUnits[UnitType.Infantry], CellManager.Instance.GetCellAtPosition(new HexCoordinate(-30, 43, -13)));
            SelectionManager.Instance.SelectObject(platoon.SelectableObject);
            PlayerLoop.RunFrame();
            InputLines.Perform("key Backspace");
            InputLines.Perform("wait 300");
            Assert.Equal(mrap.Cell, platoon.Cell);
        }

        [Fact]
        public void AUnitSentOutFromTheBaseDialogGetsAButtonForEachOrder()
        {
            TurnTests.StartSkirmish("7");
            Unit mrap = Play.Units("MRAP")[0];
            InputLines.Perform("mouse 960 540");
            InputLines.Perform("click"); // the headquarters: its dialog hides the action bar
            Assert.True(UIManager.Instance.BaseDialog.IsShowing);

            Object.FindObjectsOfType<DegarrisonElementAction>().First(d => d.gameObject.activeInHierarchy && d.Get("_cellObject") == (object)mrap).Button.onClick.Invoke();
            PlayerLoop.RunFrame();
            Assert.Same(mrap, SelectionManager.Instance.SelectedUnit);
            UnitActionButton[] buttons = Object.FindObjectsOfType<UnitActionButton>().Where(b => b.gameObject.activeInHierarchy).ToArray();
            Assert.True(buttons.Length > 8); // more than the bar made while it was shown
            Assert.All(buttons, b => Assert.Equal(((UnitAction)b.Get("_action")).GetTooltipText(), b.GetComponentInChildren<Tooltip>(true).Text));
        }

        [Fact]
        public void DroneReconRevealsEnemyMinesWithinItsRadius()
        {
            OrderTests.StartSkirmish();
            Cell target = OrderTests.FreeCell(TerrainType.Plains);
            Mine near = OrderTests.PlaceMine(target);
            Mine far = OrderTests.PlaceMine(CellManager.Instance.AllCells.First(c => OrderTests.Free(c, TerrainType.Plains) && c.Coordinate.DistanceTo(target.Coordinate) == 5));
            HumanPlayer human = PlayerManager.Instance.HumanPlayer;
            Assert.False(near.Detectable.IsDetectedBy(human));
            int points = human.PoliticalPoints;

            InputLines.Perform("key F7");
            Assert.IsType<DroneReconPlayerAbility>(SelectionManager.Instance.SelectedPlayerAbility);
            MouseClick(CellManager.Instance.GetNeighbours(target).First().Position);
            OrderTests.RunUntilIdle();
            PlayerLoop.RunFrame();
            Assert.True(near.Detectable.IsDetectedBy(human));
            Assert.False(far.Detectable.IsDetectedBy(human));
            Assert.Equal(points - 200, human.PoliticalPoints);
        }

        /// <summary>Points the mouse at the world position as the main camera shows it and left-clicks.</summary>
        static void MouseClick(Vector3 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            InputLines.Perform("mouse " + screen.x + " " + screen.y);
            InputLines.Perform("click");
        }
    }
}
