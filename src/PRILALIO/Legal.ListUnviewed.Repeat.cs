using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO;
using PRILALIO.Network.HTTP;

namespace PRILALIO
{
	public static partial class SDK
  {
		public partial class Legal : Service
		{
			public async Task<Result.ListUnviewed> ListUnviewed()
			{
				var allListing = await ListAll();

				if (!allListing.Success)
				{
					return CastResult<Result.ListUnviewed>(allListing);
				}

				var viewed = await GetViewed();

				if (!viewed.Success)
				{
					return CastResult<Result.ListUnviewed>(viewed);
				}

				var output = new List<Result.Document>();

				foreach(var document in allListing.Documents)
				{
					// A document counts as viewed when its title, the one thing MarkAsViewed
					// sends, appears as a key in the viewed map.
					if (!viewed.viewedDates.ContainsKey(document.Title))
					{
						output.Add(new Result.Document
						{
							Title = document.Title,
							Type = document.Type,
							URL = document.URL
						});
					}
				}

				return new Result.ListUnviewed
				{
					Success = true,
					Documents = output
				};
			}
		}
  }
}
