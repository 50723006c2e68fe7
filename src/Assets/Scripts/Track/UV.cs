/*
 * Four Vertice references grouped together; the class stores them and does nothing else.
 */
namespace AssemblyCSharp.Track
{
	public class UV
	{
		public Vertice A;
		public Vertice B;
		public Vertice C;
		public Vertice D;

		public UV(Vertice a, Vertice b, Vertice c, Vertice d)
		{
			this.A = a;
			this.B = b;
			this.C = c;
			this.D = d;
		}
	}
}
