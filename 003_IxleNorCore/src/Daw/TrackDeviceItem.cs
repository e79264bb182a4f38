namespace IxleNor.Core.Daw;
