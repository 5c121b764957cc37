<%@ WebService Language="C#" Class="service" %>
