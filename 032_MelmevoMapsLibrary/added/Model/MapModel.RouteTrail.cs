namespace Melmevo.MapsLibrary.Model
{
	public partial class MapModel
	{
		private bool _showRouteTrail;

		/// <summary>
		/// Gets or sets whether the route travelled so far is drawn as a trail behind the current position
		/// (the SatGen editors redraw their markers when it changes).
		/// </summary>
		public bool ShowRouteTrail
		{
			get => _showRouteTrail;
			set
			{
				_showRouteTrail = value;
				RaisePropertyChanged(nameof(ShowRouteTrail));
			}
		}
	}
}
