<%@ WebService Language="C#" Class="solmevel.ws_pos" %>
