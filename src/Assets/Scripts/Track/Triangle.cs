/*
 * Three Vertice references grouped as one triangle, with no indices.
 */
namespace AssemblyCSharp.Track
{
	public class Triangle
	{
		public Vertice A;
		public Vertice B;
		public Vertice C;

		public Triangle(Vertice a, Vertice b, Vertice c)
		{
			this.A = a;
			this.B = b;
			this.C = c;
		}
	}
}
