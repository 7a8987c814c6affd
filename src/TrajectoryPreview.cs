/*
 * Predicts a launched body's path by stepping gravity and damping forward from a start position
 * and velocity. It traces two edge lines that together form a ribbon. UpdatePreview moves this
 * object to the start, then fills paired points in its local space along with matching gradient
 * colors. Update draws the two edges as debug lines each frame, and _updateMesh turns the pairs
 * into a triangle strip on the MeshFilter. ClearPreview empties the points so that both stop.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrajectoryPreview : MonoBehaviour 
{
    public Gradient ColorGradient;
    public float GravityScale = 1f;
    public float Damping = 0.01f;
    public float FixedTimestepScale = 1f;
    public int Timesteps = 100;
    public float StartThickness = 1f;
    public float[] VelocityTurns = new float[] { 5f, -5f };
    public bool GenerateMesh = true;

    private List<Vector3> m_Points = new List<Vector3>();
    private List<Color> m_Cols = new List<Color>();
    private List<int> m_Tris = new List<int>();
    private MeshFilter m_MF;
    private Mesh m_Mesh;

    public void UpdatePreview(Vector3 startPos, Vector3 startVel)
    {
        transform.position = startPos;

        m_Points.Clear();
        m_Cols.Clear();

        // Uses the unscaled fixed step, so the prediction ignores Time.timeScale.
        float dt = Time.fixedUnscaledDeltaTime * FixedTimestepScale;
        float damp = 1f - Damping;

        Vector3 pos = startPos;
        Vector3 vel = startVel;
        Vector3 gravity = Physics.gravity * GravityScale;

        // Reference axis for the ribbon's sideways direction; it switches to world right when the
        // velocity is within about 25 degrees of it, where the cross product would shrink toward
        // zero.
        Vector3 up = Vector3.forward;
        if (Mathf.Abs(Vector3.Dot(vel.normalized, up)) > 0.9f)
        {
            up = Vector3.right;
        }

        Vector3 left = Vector3.Cross(up, vel.normalized);
        Vector3 back = Vector3.Cross(vel.normalized, left);
        Debug.DrawLine(pos, pos + (vel.normalized), Color.blue);
        Debug.DrawLine(pos, pos + (left), Color.green);
        Debug.DrawLine(pos, pos + (back), Color.cyan);            

        // The two edges start half StartThickness apart along left, and their velocities are
        // turned by VelocityTurns degrees about back, which needs at least two entries; opposite
        // turns make the edges diverge or converge.
        Vector3[] pos2 = new Vector3[] { pos, pos };
        Vector3[] vel2 = new Vector3[] { vel, vel };
        pos2[0] = pos + left * StartThickness * 0.5f;
        vel2[0] = (Quaternion.AngleAxis(VelocityTurns[0], back) * vel);
        pos2[1] = pos - left * StartThickness * 0.5f;
        vel2[1] = (Quaternion.AngleAxis(VelocityTurns[1], back) * vel);

        m_Points.Add(transform.InverseTransformPoint(pos2[0]));
        m_Points.Add(transform.InverseTransformPoint(pos2[1]));
        m_Cols.Add(ColorGradient.Evaluate(0f));
        m_Cols.Add(ColorGradient.Evaluate(0f));

        for (int i = 0; i < Timesteps; ++i)
        {
            for (int p = 0; p < 2; ++p)
            {
                // Semi-implicit Euler: gravity and then damping change the velocity before it
                // moves the position; with Damping 0.01, velocity keeps 0.99 of itself per step,
                // about 0.37 after 100 steps without gravity.
                vel2[p] += gravity * dt;
                vel2[p] *= damp;

                pos2[p] += vel2[p] * dt;

                m_Points.Add(transform.InverseTransformPoint(pos2[p]));
            }
            // Color t runs from 0 to 1 across the steps; each step adds one point per edge and two
            // colors, so both lists stay at 2 + 2 × Timesteps entries.
            float t = ((float)i / (float)(Timesteps - 1));
            m_Cols.Add(ColorGradient.Evaluate(t));
            m_Cols.Add(ColorGradient.Evaluate(t));
        }

        if (GenerateMesh) 
        {
            _updateMesh();
        }
    }

    public void ClearPreview()
    {
        m_Points.Clear();
        m_Cols.Clear();

        // clear mesh:
        if (GenerateMesh && m_Mesh != null)
        {
            m_Mesh.Clear();
        }
    }

    public void Update()
    {
        if (m_Points.Count > 1)
        {
            // Pairs sit at even and odd indices, one index per edge, so this draws each edge
            // between consecutive pairs.
            int trajLength = (m_Points.Count - 2) / 2;
            for(int i=0; i< trajLength; ++i)
            {
                Vector3 p00 = transform.TransformPoint(m_Points[i * 2]);
                Vector3 p01 = transform.TransformPoint(m_Points[(i + 1) * 2]);
                Debug.DrawLine(p00, p01, Color.yellow);

                Vector3 p10 = transform.TransformPoint(m_Points[i*2 + 1]);
                Vector3 p11 = transform.TransformPoint(m_Points[(i+1) * 2 + 1]);
                Debug.DrawLine(p10, p11, Color.yellow);
            }
        }
    }

    private void _updateMesh()
    {
        if (m_Mesh == null)
        {
            m_Mesh = new Mesh();
            m_Mesh.name = "trajectoryPreview";
        }

        if (m_MF == null)
        {
            // Requires a MeshFilter on this object.
            m_MF = GetComponent<MeshFilter>();
        }
        m_MF.mesh = m_Mesh;

        m_Mesh.Clear();

        int verts = (m_Points.Count - 2) / 2;
        // Each step i forms a quad from pairs i and i+1, split into two triangles; with 100
        // Timesteps there are 202 vertices and 600 indices. The index list is rebuilt only when
        // that count changes.
        int tris = verts * 6;  // 2 tris per vert
        if (m_Tris.Count != tris)
        {
            m_Tris.Clear();
            for (int i = 0; i < verts; ++i)
            {
                // tri 0:
                m_Tris.Add(i * 2);
                m_Tris.Add(i * 2 + 1);
                m_Tris.Add((i + 1) * 2 + 1);

                // tri 1:
                m_Tris.Add(i * 2);
                m_Tris.Add((i + 1) * 2 + 1);
                m_Tris.Add((i + 1) * 2);
            }
        }

        // Vertices are set before triangles so that no index points past the vertex count.
        m_Mesh.SetVertices(m_Points);
        m_Mesh.SetColors(m_Cols);
        m_Mesh.SetTriangles(m_Tris, 0);
        m_Mesh.RecalculateBounds();
        m_Mesh.RecalculateNormals();
    }
}
