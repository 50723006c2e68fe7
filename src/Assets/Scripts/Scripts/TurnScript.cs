/*
 * Renders a Turn model as two flat strip meshes around the track point with three connections that
 * lies closest to the turn's position. One strip runs from one leg through the junction onto the
 * branch used for STRAIGHT, and the other onto the second branch. Start, and each Update while the
 * component is inactive, call CreateTrack, which builds nothing until the position is in range and
 * near a track point. Once built, Update compares Turn.State with the last state shown and enables
 * one of the two renderers. Stop destroys both objects and clears isActive, so a later Update
 * builds them again.
 */
using System;
using AssemblyCSharp.Track;
using AssemblyCSharp.TrackHelper;
using AssemblyCSharp.TrackObjects;
using UnityEngine;

namespace AssemblyCSharp.Scripts
{
    public class TurnScript : MonoBehaviour
    {
        /// <summary>
        /// Model this component mirrors; while it is null, nothing is built and each Update calls
        /// CreateTrack without effect.
        /// </summary>
        public Turn Turn;

        private Vector3 lastTurnPos;
        /// <summary>
        /// State the renderers were last switched for; UpdateVisibleTurnState only does work when
        /// Turn.State differs from it or the component is not yet active.
        /// </summary>
        private TurnStates lastTurnState;
        /// <summary>
        /// Holds the mesh built with TURN geometry, which is shown while Turn.State is not
        /// STRAIGHT.
        /// </summary>
        private GameObject turnGameObjectStraight;
        /// <summary>
        /// Holds the mesh built with STRAIGHT geometry, which is shown while Turn.State is
        /// STRAIGHT.
        /// </summary>
        private GameObject turnGameObjectTurned;
        /// <summary>
        /// Set once both objects exist; Stop clears it so that Update rebuilds them.
        /// </summary>
        private bool isActive;

        private void Start()
        {
            if (Turn != null)
            {
                transform.GetComponent<ParticleSystem>().enableEmission = false;
                name = "Turn " + Turn.Id;
                CreateTrack();
            }
        }

        /// <summary>
        /// Builds both turn objects only for a valid position; otherwise isActive stays false and
        /// the next Update tries again.
        /// </summary>
        private void CreateTrack()
        {
            if (Turn != null)
            {

                if (!PositionIsInvalid(Turn.Position))
                {
                // Both objects have no parent and sit at z = 0.5, so the mesh vertices, which are
                // computed in track coordinates, end up shifted by that offset in the world.
                turnGameObjectStraight = new GameObject("Turn " + Turn.Id + " straight");
                turnGameObjectStraight.transform.position = new Vector3(0, 0, 0.5f);

                turnGameObjectTurned = new GameObject("Turn " + Turn.Id + " turned");
                turnGameObjectTurned.transform.position = new Vector3(0, 0, 0.5f);

                turnGameObjectStraight.tag = "Turn";
                turnGameObjectTurned.tag = "Turn";
                // Each mesh gets the geometry opposite to its object's name: the mesh on the
                // turned object receives STRAIGHT geometry and the mesh on the straight object
                // receives TURN geometry. UpdateVisibleTurnState applies the same swap when it
                // chooses which one to show.
                Mesh turnedMesh = BuildGameObject( turnGameObjectTurned);
                Mesh straightMesh = BuildGameObject( turnGameObjectStraight);
                Generate3DTurnMeshes(ref turnGameObjectStraight, TurnStates.STRAIGHT, turnedMesh);
                Generate3DTurnMeshes(ref turnGameObjectTurned, TurnStates.TURN, straightMesh);

                    lastTurnPos = Turn.Position;
                    lastTurnState = Turn.State;

                    // Runs while isActive is still false, which forces the renderer switch even
                    // though lastTurnState already equals Turn.State.
                    UpdateVisibleTurnState();
                    isActive = true;
                }
            }
        }

        /// <summary>
        /// Enables one of the two renderers, or neither when the position is invalid; the position
        /// check scans all track points and runs only on a state change or before activation.
        /// </summary>
        private void UpdateVisibleTurnState()
        {
            if (Turn.State != lastTurnState || !isActive)
            {
                if (PositionIsInvalid(Turn.Position))
                {
                    turnGameObjectStraight.GetComponent<Renderer>().enabled = false;
                    turnGameObjectTurned.GetComponent<Renderer>().enabled = false;
                }
                else if (Turn.State != TurnStates.STRAIGHT)
                {
                    turnGameObjectStraight.GetComponent<Renderer>().enabled = true;
                    turnGameObjectTurned.GetComponent<Renderer>().enabled = false;
                }
                else
                {
                    turnGameObjectStraight.GetComponent<Renderer>().enabled = false;
                    turnGameObjectTurned.GetComponent<Renderer>().enabled = true;
                }
                // Recorded even when both renderers were hidden, so a position that becomes valid
                // again without a state change does not re-enable them here.
                lastTurnState = Turn.State;
            }
        }

        private void Update()
        {
            if (isActive)
            {
                UpdateVisibleTurnState();
            }
            //when inactive create it now
            else
            {
                CreateTrack();
            }
        }

        /// <summary>
        /// Destroy takes effect only at the end of the frame, so the renderers are disabled at
        /// once; nulling the fields and clearing isActive makes the next Update call CreateTrack.
        /// </summary>
        public void Stop()
        {
            Debug.Log("Destroying turn object.");
            if (turnGameObjectStraight != null)
            {
                turnGameObjectStraight.GetComponent<Renderer>().enabled = false;
                Destroy(turnGameObjectStraight);
                turnGameObjectStraight = null;
            }
            if (turnGameObjectTurned != null)
            {
                turnGameObjectTurned.GetComponent<Renderer>().enabled = false;
                Destroy(turnGameObjectTurned);
                turnGameObjectTurned = null;
            }
            isActive = false;
        }


        /// <summary>
        /// Adds a MeshFilter and a shadowless MeshRenderer and returns the filter's cleared mesh,
        /// which Generate3DTurnMeshes fills later; it stays empty if no junction is found.
        /// </summary>
        private Mesh BuildGameObject(GameObject gameObject)
        {
            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
            Mesh m = meshFilter.mesh;
            m.Clear();

            MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.material.color = Color.yellow;
            meshRenderer.GetComponent<Renderer>().material = new Material(ResourceManager.ShaderSpritesDefault);

            return m;
        }

        private void Generate3DTurnMeshes(ref GameObject gameObject, TurnStates state, Mesh turnMesh)
        {
            // Searches for the closest track point with exactly three connections, passing 50 as
            // the distance argument; if none is found, the mesh keeps its cleared state.
            TrackPoint TrackPoint = TrackHelper.TrackHelper.FindClosestTrackPoint(Main.SystemModel.TrackPoints, Turn.Position, 50, tp => tp.Connections.Count == 3);
            if (TrackPoint == null)
            {
                return;
            }
            TrackPoint tp1, tp2, tp3;
            // Splits the junction into three neighbours: the tp1 leg is always drawn, tp2 is used
            // for STRAIGHT and tp3 for TURN.
            Utility.IdentifyTurnComponents(TrackPoint, out tp1, out tp2, out tp3);

            // Each offset is the segment direction turned 90 degrees in the x-y plane, mapping (x,
            // y) to (y, -x) so that (1, 0) becomes (0, -1), then normalized and scaled to
            // HalfTrackWidthInMM/4, which makes each strip HalfTrackWidthInMM/2 wide.
            Vector3 b1 = TrackPoint.Position - tp1.Position;
            b1.Normalize();
            b1 = new Vector3(b1.y, -b1.x, 0).normalized;
			b1.Scale(new Vector3( GameConstants.HalfTrackWidthInMM/4, GameConstants.HalfTrackWidthInMM/4, GameConstants.HalfTrackWidthInMM/4));

            Vector3 b2 = tp2.Position - TrackPoint.Position;
            b2.Normalize();
            b2 = new Vector3(b2.y, -b2.x, 0).normalized;
			b2.Scale(new Vector3( GameConstants.HalfTrackWidthInMM/4, GameConstants.HalfTrackWidthInMM/4, GameConstants.HalfTrackWidthInMM/4));

            Vector3 b3 = tp3.Position - TrackPoint.Position;
            b3.Normalize();
            b3 = new Vector3(b3.y, -b3.x, 0).normalized;
			b3.Scale(new Vector3( GameConstants.HalfTrackWidthInMM/4, GameConstants.HalfTrackWidthInMM/4, GameConstants.HalfTrackWidthInMM/4));

            Vertice tp1v1 = null, tp1v2 = null, tp2v1 = null, tp2v2 = null, tp3v1 = null, tp3v2 = null, tp4v1 = null, tp4v2 = null;

            // The tp2v pair sits at tp1 and the tp1v pair at the junction; the junction pair is
            // offset with b1 for both quads.
            tp2v1 = new Vertice(tp1.Position + b1);
            tp2v2 = new Vertice(tp1.Position - b1);
            tp1v1 = new Vertice(TrackPoint.Position + b1);
            tp1v2 = new Vertice(TrackPoint.Position - b1);

            tp3v1 = new Vertice(tp2.Position + b2);
            tp3v2 = new Vertice(tp2.Position - b2);

            tp4v1 = new Vertice(tp3.Position + b3);
            tp4v2 = new Vertice(tp3.Position - b3);

            // An outer vertex farther than 100 from its junction vertex is pulled toward it until
            // the gap is exactly 100; at a distance of 250 it moves 150, so long legs shrink to a
            // short stub.
            if (Vector3.Distance(tp1v1.Position, tp2v1.Position) > 100)
            {
                tp2v1.Position += (tp1v1.Position - tp2v1.Position).normalized * (Vector3.Distance(tp1v1.Position, tp2v1.Position) - 100);
            }
            if (Vector3.Distance(tp1v2.Position, tp2v2.Position) > 100)
            {
                tp2v2.Position += (tp1v2.Position - tp2v2.Position).normalized * (Vector3.Distance(tp1v2.Position, tp2v2.Position) - 100);
            }

            if (Vector3.Distance(tp1v1.Position, tp3v1.Position) > 100)
            {
                tp3v1.Position += (tp1v1.Position - tp3v1.Position).normalized * (Vector3.Distance(tp1v1.Position, tp3v1.Position) - 100);
            }
            if (Vector3.Distance(tp1v2.Position, tp3v2.Position) > 100)
            {
                tp3v2.Position += (tp1v2.Position - tp3v2.Position).normalized * (Vector3.Distance(tp1v2.Position, tp3v2.Position) - 100);
            }

            if (Vector3.Distance(tp1v1.Position, tp4v1.Position) > 100)
            {
                tp4v1.Position += (tp1v1.Position - tp4v1.Position).normalized * (Vector3.Distance(tp1v1.Position, tp4v1.Position) - 100);
            }
            if (Vector3.Distance(tp1v2.Position, tp4v2.Position) > 100)
            {
                tp4v2.Position += (tp1v2.Position - tp4v2.Position).normalized * (Vector3.Distance(tp1v2.Position, tp4v2.Position) - 100);
            }


            Vector3[] tVertices = new Vector3[6];
            int[] tTriangles = new int[12];


            // Vertices 0 and 1 form the tp1 end, 2 and 3 the junction, and 4 and 5 the end of the
            // branch chosen by state.
            tVertices[0] = tp2v1.Position;
            tVertices[1] = tp2v2.Position;
            tVertices[2] = tp1v1.Position;
            tVertices[3] = tp1v2.Position;

            if (state == TurnStates.STRAIGHT)
            {
                tVertices[4] = tp3v1.Position;
                tVertices[5] = tp3v2.Position;
            }
            else
            {
                tVertices[4] = tp4v1.Position;
                tVertices[5] = tp4v2.Position;
            }

            Color[] colors = new Color[] { new Color32(203, 203, 0, 255), new Color32(203, 203, 0, 255), new Color32(203, 203, 0, 255), new Color32(203, 203, 0, 255), new Color32(203, 203, 0, 255), new Color32(203, 203, 0, 255) };

            // Triangles (1,0,2) and (3,1,2) make the first quad and (3,2,4) and (5,3,4) the
            // second; the two quads share the junction edge 2-3.
            tTriangles[0] = 1;
            tTriangles[1] = 0;
            tTriangles[2] = 2;
            tTriangles[3] = 3;
            tTriangles[4] = 1;
            tTriangles[5] = 2;
            tTriangles[6] = 3;
            tTriangles[7] = 2;
            tTriangles[8] = 4;
            tTriangles[9] = 5;
            tTriangles[10] = 3;
            tTriangles[11] = 4;

            Vector2[] uvs = new Vector2[] { new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0) };

            // Vertices are set before triangles, so every index refers to an existing vertex; the
            // six colors and six UVs match the vertex count.
            turnMesh.vertices = tVertices;
            turnMesh.triangles = tTriangles;
            turnMesh.RecalculateNormals();
            turnMesh.colors = colors;
            turnMesh.uv = uvs;
            turnMesh.Optimize();
        }


        /// <summary>
        /// A position is invalid when any coordinate lies outside ±2,000,000 or when no track point
        /// is closer than 50; with no track points, every position is invalid. For example,
        /// (10,0,0) with a track point at (0,40,0) is 41.2 away and therefore valid.
        /// </summary>
        public static bool PositionIsInvalid(Vector3 a)
        {
            if (a.x < -2000000f || a.x > 2000000f)
            {
                return true;
            }
            else if (a.y < -2000000f || a.y > 2000000f)
            {
                return true;
            }
            else if (a.z < -2000000f || a.z > 2000000f)
            {
                return true;
            }
            else
            {
                foreach (TrackPoint tp in Main.SystemModel.TrackPoints)
                {
                    if ((tp.Position - a).magnitude < 50f)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
